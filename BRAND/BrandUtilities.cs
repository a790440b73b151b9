/*
 * Static helpers: one parses numbers whether the text used a dot or a comma as separator, and the
 * other lists installed COM ports in numeric order.
 */
using System;
using System.IO.Ports;

namespace BRAND
{
    public class BrandUtilities
    {

        public BrandUtilities() 
        { 
        }

        /// <summary>
        /// Unparsable text gives 0.0 instead of an exception. For example, "0.150" under a culture
        /// using ',' becomes "0,150" and parses to 0.15.
        /// </summary>
        public static double ToDouble(string x)
        {
            // Where the culture's decimal separator is ',', '.' must become ','.
            if (System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == ",")
            {
                x = x.Replace('.', ',');
            }
            else
            {
                x = x.Replace(',', '.');
            }

            try
            {
                return Convert.ToDouble(x);
            }
            catch (FormatException)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Each pass picks the smallest COM number above the one taken last, and the loop ends when
        /// none is left, so COM10, COM3 and COM1 come back as COM1, COM3, COM10. Names without the
        /// COM prefix or with a non-numeric suffix are skipped, a number already taken is not taken
        /// again, and COM0 and numbers of 100000 or more are never chosen.
        /// </summary>
        public static string[] GetInstalledPorts()
        {
            string[] allPortNames = SerialPort.GetPortNames();
            string[] PortList = new string[allPortNames.GetLength(0)];


            int ccomn = 0;
            int n;


            // Sortiere die gefundenen Ports
            int ccom = 0, idxCCOM = 0, prevCCOM = 0;
            while (true)
            {  
                idxCCOM = 0;
                n = 100000;
                for (int i = 0; i < allPortNames.GetLength(0); i++)
                {
                    if (allPortNames[i].StartsWith("COM"))
                    {
                        try
                        {
                            ccom = Convert.ToInt32(allPortNames[i].Substring(3));
                        }
                        catch
                        {
                            continue;
                        }
                        
                        if (ccom > prevCCOM && ccom < n)
                        {
                            n = ccom;
                            idxCCOM = i;
                        }
                    }
                }

                if (n == 100000)
                    break;
                
                prevCCOM = n;

                PortList[ccomn] = allPortNames[idxCCOM];
                ccomn++;
            }

            // Resize list
            if (PortList.GetLength(0) > ccomn)
                Array.Resize(ref PortList, ccomn);

            return PortList;
        }
    }
}
