/*
 * Wraps one CultureInfo for the user interface, which the only constructor sets and the property
 * then exposes read-only.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace BRAND
{
    [Serializable]
    public class ConfigLanguage
    {
        private CultureInfo uiCulture = CultureInfo.InvariantCulture;

        public CultureInfo UICulture { get { return uiCulture; } }
        
        public ConfigLanguage(CultureInfo aCulture)
        {
            uiCulture = aCulture;
        }
    }
}
