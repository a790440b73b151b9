/*
 * Keeps a list of device settings records and reads and writes them as a text file. The file's
 * first line is the EvmHeader text, its second line holds the environment flags, and each further
 * line holds one semicolon-separated record. BDivCfg holds one device's settings and converts them
 * to and from such a line; WriteCfg produces the 13 fields in the order the string constructor
 * reads them. BrandConfig loads the file into an array, lets callers read, add, replace and remove
 * entries by index, and writes the array back to the file it last loaded. LoadConfiguration has to
 * run first, because AddDevice and the parameterless SaveConfiguration need the array and path it
 * sets.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;

namespace BRAND
{
    /// <summary>
    /// One device's settings. Handle is runtime-only state: WriteCfg does not write it, CompareTo
    /// does not compare it, and the string constructor leaves it at IntPtr.Zero.
    /// </summary>
    public class BDivCfg
    {
        public const string EvmHeader = "BRAND - Environment V1.00";


        #region "Getter & Setter"

        /// <summary>
        /// Joins with a single backslash and does not check for one already at the end; the
        /// defaults give the working directory followed by \Titrette.Ptk.
        /// </summary>
        public string FullLogFile
        {
            get
            {
                return Directory + @"\" + LogFileName;
            }
        }


        /// <summary>
        /// Only the four exact Type strings NV10, NV25, NV50 and NV100 map to a volume; any other
        /// text, including the empty default, gives 0.0.
        /// </summary>
        public double NominalVolume
        {
            get
            {
                if (Type == "NV10")
                    return 10.0;
                else if (Type == "NV25")
                    return 25.0;
                else if (Type == "NV50")
                    return 50.0;
                else if (Type == "NV100")
                    return 100.0;
                return 0.0;
            }
        }

        /// <summary>
        /// Nominal volume plus the stored adjustment: Type NV25 with AdjustmentValue 0.150 gives
        /// 25.15, and with an unknown Type the result is just the adjustment.
        /// </summary>
        public double UserCalWeight
        {
            get
            {
                return NominalVolume + AdjustmentValue;
            }
        }

        #endregion

        public IntPtr Handle;

        public string Name;
        public Point Position;
        public string COMx;
        public string SerialNo;
        public string Type;
        public double AdjustmentValue;
        public string Directory;
        public string NextAdjustment;
        public uint Flags;
        public string LogFileName;
        

        /// <summary>
        /// These defaults are used for a new device and are kept by the string constructor whenever
        /// a line fails its checks. Directory is the process's working directory at the time of
        /// construction.
        /// </summary>
        public BDivCfg()
        {
            Handle = IntPtr.Zero;
            Name = "Titrette";
            Position = new Point(-1,-1);
            COMx = "none";
            SerialNo = "";
            Type = "";
            Directory = System.IO.Directory.GetCurrentDirectory();
            LogFileName = "Titrette.Ptk";
            NextAdjustment = "";
            Flags = 33532;
            AdjustmentValue = 0.0;
        }


        public BDivCfg(string CfgLine)
            : this()
        {
            string[] cfgitems = CfgLine.Split(new char[] { ';' });
            if (cfgitems.Length != 13)
                return;
            if (cfgitems[0] != "BDiv")
                return;
            if (cfgitems[1] != "1")
                return;
            Name = cfgitems[2];
            COMx = cfgitems[3];
            SerialNo = cfgitems[4];
            Type = cfgitems[5];
            AdjustmentValue = BrandUtilities.ToDouble(cfgitems[6]);
            NextAdjustment = cfgitems[7];
            Flags = Convert.ToUInt32(cfgitems[8]);
            Directory = cfgitems[9];
            LogFileName = cfgitems[10];
            Position = new Point(Convert.ToInt32(cfgitems[11]), Convert.ToInt32(cfgitems[12]));
        }


        ///  Dies ist ein Kopie-Konstruktor
        public BDivCfg(BDivCfg c)
        {
            // Copies every field including Handle. Point is a value type and strings are
            // immutable, so the copy can be edited without changing the source.
            Handle = c.Handle;
            Name = c.Name;
            Position = c.Position;
            COMx = c.COMx;
            SerialNo = c.SerialNo;
            Type = c.Type;
            AdjustmentValue = c.AdjustmentValue;
            NextAdjustment = c.NextAdjustment;
            Flags = c.Flags;
            Directory = c.Directory;
            LogFileName = c.LogFileName;
        }


        /// <summary>
        /// Field-by-field equality over everything WriteCfg stores, returning false for null.
        /// Handle is not compared, so two entries with the same settings but different handles
        /// compare equal.
        /// </summary>
        public bool CompareTo(BDivCfg cfg)
        {
            if (cfg == null)
                return false;
            if (Name != cfg.Name)
                return false;
            if (Position.X != cfg.Position.X)
                return false;
            if (Position.Y != cfg.Position.Y)
                return false;
            if (COMx != cfg.COMx)
                return false;
            if (SerialNo != cfg.SerialNo)
                return false;
            if (Type != cfg.Type)
                return false;
            if (AdjustmentValue != cfg.AdjustmentValue)
                return false;
            if (NextAdjustment != cfg.NextAdjustment)
                return false;
            if (Flags != cfg.Flags)
                return false;
            if (Directory != cfg.Directory)
                return false;
            if (LogFileName != cfg.LogFileName)
                return false;

            return true;
        }

        // Erzeugen eines Eintrag für die Gerätekonfigurationsdatei
        public string WriteCfg()
        {
            // Field order is kind, version, name, port, serial number, type, adjustment, next
            // adjustment, flags, directory, log file name, X and Y, 13 in all, matching the
            // indices the string constructor reads.
            StringBuilder evmRecord = new StringBuilder("BDiv" + ";" + "1");

            evmRecord.Append(';');
            evmRecord.Append(Name);
            evmRecord.Append(';');
            evmRecord.Append(COMx);
            evmRecord.Append(';');
            evmRecord.Append(SerialNo);
            evmRecord.Append(';');
            evmRecord.Append(Type);
            evmRecord.Append(';');
            evmRecord.Append(AdjustmentValue.ToString("F3").Replace(',', '.'));
            evmRecord.Append(';');
            evmRecord.Append(NextAdjustment);
            evmRecord.Append(';');
            evmRecord.Append(Flags.ToString());
            evmRecord.Append(';');
            evmRecord.Append(Directory);
            evmRecord.Append(';');
            evmRecord.Append(LogFileName);
            evmRecord.Append(';');
            evmRecord.Append(Position.X.ToString());
            evmRecord.Append(';');
            evmRecord.Append(Position.Y.ToString());

            return evmRecord.ToString();
        }

        /// <summary>
        /// Returns a new object parsed from the line and leaves this instance unchanged.
        /// </summary>
        public BDivCfg ReadCfg(string cfg)
        {
            return new BDivCfg(cfg);
        }
    }
     

    /// <summary>
    /// Holds the loaded device list, the path of the file it came from and the last error text;
    /// ErrorString tells why a load or save returned a failure value.
    /// </summary>
    public class BrandConfig
    {
        /// <summary>
        /// Bit values that can be combined in m_EvmFlags, which is stored as the second line of the
        /// file.
        /// </summary>
        [FlagsAttribute]
        public enum EvmFlags : int
                {
                    OPEN_MINIMIZED = 1,
                    EXPERT_MODUS = 2,
                };


        #region "private member"

        /// <summary>
        /// Set by LoadConfiguration and reused by the parameterless SaveConfiguration and
        /// ReadDeviceNames; null after a failed load or a wrong header.
        /// </summary>
        private string m_PathAndName;
        private string m_CfgError;
        /// <summary>
        /// Null until LoadConfiguration gets past its path checks; from then on its length always
        /// equals the number of devices, possibly zero.
        /// </summary>
        private BDivCfg[] m_BDivCfgs;
        #endregion

        // Environment-Flags
        public int m_EvmFlags;


        // Konstruktor initialisiert die interne Gerätekonfigurationsliste
        public BrandConfig()
        {
            m_PathAndName = null;
            m_EvmFlags = 0;
            m_CfgError = "Configuration empty";
            m_BDivCfgs = null;
        }

        // Sucht die Position einer bestimmte Geräte-Handle
        public int IndexFromHandle(IntPtr Handle)
        {
            if (m_BDivCfgs == null)
                return -2;
            for (int i = 0; i < m_BDivCfgs.GetLength(0); i++)
                if (m_BDivCfgs[i].Handle == Handle)
                    return i;
            return -1;
        }


        // Zählt die Anzahl der in der Konfiguration vorhandenen Geräte
        public int DeviceCount
        {
            get
            {
                if (m_BDivCfgs != null)
                    return m_BDivCfgs.GetLength(0);
                else
                    return 0;
            }
        }

        // Liest eine Gerätekonfigurationsdatei. Wird kein Name übergeben, dann wird
        // der Standardname zum Lesen benutzt
        public int LoadConfiguration(string PathAndName)
        {
            StreamReader strRead;
            StreamWriter strWrite;


            // stelle aktuelle Anzahl der bekannten Geräte auf null
            int cnt = 0;
            // Clearing state first means an early return below leaves no path or flags from an
            // earlier load, although the device array keeps its old contents.
            m_CfgError = null;
            m_PathAndName = null;
            m_EvmFlags = 0;

            // Wenn ein Pfad übergeben wird, dann kopiere den Pfad, der Standard-Pfad wird mit überschrieben
            // wenn keine Datei unter dem vorgegebenen Namen gefunden werden kann, dann legt die Routine eine
            // neue Datei mit entsprechendem Inhalt an.
            try
            {
                // FileInfo throws ArgumentNullException for a null name, which selects the default
                // file, and ArgumentException for an empty or malformed name; any other failure is
                // reported with a generic text.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(PathAndName);

                m_PathAndName = fileInfo.FullName;
            }
            catch (ArgumentNullException)
            {
                // Standardwerte lauten ".\\Devices.Evm"
                m_PathAndName = ".\\Devices.Evm";
            }
            catch (ArgumentException)
            {
                m_CfgError = "Ungültiger Pfad- und/oder Dateiname.\nName: \"" + PathAndName + "\"";
                return 0;
            }
            catch
            {
                m_CfgError = "Unbekannter Fehler aufgetreten.";
                return 0;
            }


            // Wenn die Datei noch nicht existiert, dann lege eine neue Datei an, falls notwendig, lege erst ein neues Verzeichnis an.
            if (!File.Exists(m_PathAndName))
            {
                // Creates the missing folder and a file holding only the header, so the read below
                // finds a valid but empty environment and returns 0.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(m_PathAndName);

                System.IO.DirectoryInfo di = fileInfo.Directory;
                if (!di.Exists)
                    di.Create();

                // lege neue Datei an                
                strWrite = new StreamWriter(m_PathAndName);
                strWrite.WriteLine(BDivCfg.EvmHeader);
                strWrite.Close();
            }

            // Durchsuche die Gerätekonfigurationsdatei nach konfigurierten Geräten.
            // Ist einmal die Datei bzw. das Verzeichnis angelegt worden, dann wird immer der Verzeichnisname
            // mit der Konfigurationsdatei mit gespeichert, um bei automatischem Anlegen einer neuen Geräteumgebung
            // diesen nicht ändern zu müssen. Periodisch kann die Konfiguration immer wieder geladen werden, um auf
            // neue Konfigurationen zu reagieren.
            if (File.Exists(m_PathAndName))
            {
                strRead = new StreamReader(m_PathAndName);

                string checkHeader = strRead.ReadLine();

                if (checkHeader != BDivCfg.EvmHeader)
                {
                    // After a wrong first line the path is cleared, so a following parameterless
                    // SaveConfiguration fails instead of writing to that file.
                    m_CfgError = "Datei enthält keine Geräteumgebung: \"" + m_PathAndName + "\"";
                    m_PathAndName = null;
                }
                else
                {
                    // Environment-Flags auslesen
                    m_EvmFlags = Convert.ToInt32(strRead.ReadLine());

                    // globale Konfiguration allocieren
                    int slen = 5;
                    // Starts with room for 5 entries and grows by 5 whenever the count reaches
                    // that size. In a header-only file the flags ReadLine returns null,
                    // Convert.ToInt32 turns that into 0, and the loop below does not run.
                    m_BDivCfgs = new BDivCfg[slen];

                    m_CfgError = null;

                    while (!strRead.EndOfStream)
                    {
                        string cfgline = strRead.ReadLine();
                        // Every remaining line becomes an entry; a line that fails the parse
                        // checks, even a blank one, is kept with default values rather than
                        // skipped.
                        m_BDivCfgs[cnt] = new BDivCfg(cfgline);
                        if (m_BDivCfgs[cnt] != null)
                            cnt++;

                        // reallocieren der Geräte-Konfigurations- und der Indextabelle
                        if (cnt >= slen)
                        {
                            slen += 5;
                            // With 7 records the array grows from 5 to 10 after the fifth entry
                            // and is trimmed to 7 after the loop.
                            Array.Resize<BDivCfg>(ref m_BDivCfgs, slen);
                        }
                    }
                }

                strRead.Close();
            }

            // langen der Gerätekonfigurationstabelle auf entsprechende Anzahl angepasst,
            // auch wenn keine Geräte gefunden wurden
            Array.Resize<BDivCfg>(ref m_BDivCfgs, cnt);

            // Array.Resize on a null array creates a new one of length cnt, so even after a header
            // mismatch the list is empty but not null.
            return cnt;
        }

        // Speichert die im Objekt enthaltene Gerätekonfiguration in die im Namen angegebene Datei 
        // Vorhandene Dateien werden nur überschrieben, wenn Overwrite gesetzt ist.
        public bool SaveConfiguration(string PathAndName, bool Overwrite)
        {
            // The existence check runs before the list check, so an existing file with Overwrite
            // false is refused even when nothing is loaded.
            if (File.Exists(PathAndName) && !Overwrite)
            {
                m_CfgError = "Datei existiert bereits";
                return false;
            }

            try
            {
                if (m_BDivCfgs == null)
                {
                    m_CfgError = "Konfiguration ist nicht definiert";
                    return false;
                }

                // Passing false truncates an existing file. Any failure while opening or writing,
                // including a null path, ends in the catch and returns false.
                StreamWriter strWrite = new StreamWriter(PathAndName, false);

                strWrite.WriteLine(BDivCfg.EvmHeader);
                strWrite.WriteLine(m_EvmFlags.ToString());   // Environment Options

                for (int i = 0; i < m_BDivCfgs.Length; i++)
                {
                    strWrite.WriteLine(m_BDivCfgs[i].WriteCfg());
                }
                strWrite.Close();
            }
            catch
            {
                m_CfgError = "Datei kann nicht geöffnet werden";
                return false;
            }


            return true;
        }

        // Überschreibt die Konfigurationsdatei, die beim letzten LoadConfiguration() verwendet wurde
        public bool SaveConfiguration()
        {
            // Writes to the path of the last load; when that load failed or met a wrong header the
            // path is null and the save returns false.
            return SaveConfiguration(m_PathAndName, true);
        }

        // Ist nicht 100%ig sauber implementiert wegen benutzung statischer Arraytypen ...
        public bool AddDevice(BDivCfg cfg)
        {
            // Needs a list from LoadConfiguration. The new entry goes at the end, so existing
            // indices stay valid, and the caller's object is stored rather than a copy.
            if (m_BDivCfgs == null)
                return false;

            int lastpos = m_BDivCfgs.Length;

            Array.Resize<BDivCfg>(ref m_BDivCfgs, lastpos + 1);

            m_BDivCfgs[lastpos] = cfg;

            return true;
        }

        public BDivCfg GetDevice(int idx)
        {
            // Returns the stored object itself, so changes to it change the configuration; the
            // copy constructor gives an independent object. An unloaded list or an out-of-range
            // index gives null.
            if (m_BDivCfgs == null) 
                return null;

            if ((idx < 0) || (idx >= m_BDivCfgs.Length))
                return null;
            return m_BDivCfgs[idx];
        }

        public bool RemoveDevice(int idx)
        {
            if (m_BDivCfgs == null) 
                return false;

            if ((idx < 0) || (idx >= m_BDivCfgs.Length))
                return false;

            // Shifts later entries down one place before shrinking, so every index above idx drops
            // by one: removing index 1 from [A, B, C] leaves [A, C].
            for (int i=idx; i<(m_BDivCfgs.Length-1); i++)
                    m_BDivCfgs[i] = m_BDivCfgs[i+1];

            Array.Resize<BDivCfg>(ref m_BDivCfgs, m_BDivCfgs.Length - 1);

            return true;
        }

        public bool UpdateDevice (int idx, BDivCfg newconfig)
        {
            if (m_BDivCfgs == null)
                return false;
            if ((idx < 0) || (idx >= m_BDivCfgs.Length))
                return false;

            // Stores the reference passed in, so that object itself becomes the entry.
            m_BDivCfgs[idx] = newconfig;

            return true;
        }

        public string ErrorString
        {
            get
            {
                return m_CfgError;
            }
        }
        public string ConfigFileFullName
        {
            get 
            {
                return m_PathAndName;
            }
        }
        /// <summary>
        /// Both path helpers work on the last loaded path and return null when there is none.
        /// </summary>
        public string ConfigFilePath
        {
            get
            {
                return System.IO.Path.GetDirectoryName(m_PathAndName);
            }
        }
        public string ConfigFileName
        {
            get
            {
                return System.IO.Path.GetFileName(m_PathAndName);
            }
        }

        /// <summary>
        /// Reads the file at the last loaded path again rather than the in-memory list, so unsaved
        /// changes are not seen, and it needs that path to be set. A file whose first line does not
        /// contain the header yields null. Only lines with exactly 13 fields count; an empty
        /// DevType accepts all of them, otherwise the first field must contain DevType, e.g.
        /// "BDiv". Each match contributes its third field, the device name.
        /// </summary>
        public string[] ReadDeviceNames(string DevType)
        {
              int    cnt = 0;
            int slen = 20;
              string[] names = new string[slen];
            StreamReader strRead = new StreamReader(m_PathAndName);

              string eingelesen = strRead.ReadLine();

                if (!eingelesen.Contains(BDivCfg.EvmHeader))
                {
                  strRead.Close();
                   return null;
                }
   
                while (!strRead.EndOfStream)
                {
                 eingelesen     = strRead.ReadLine();
                    string[] cfgitems = eingelesen.Split(new char[] { ';' });
                    if (cfgitems.Length == 13)
                    {
                        if (DevType.Length <= 0 || cfgitems[0].Contains(DevType))
                        {
                            // Starts with room for 20 names and grows by 5; the result is trimmed
                            // to the number actually found.
                            if (cnt >= slen)
                            {
                                slen += 5;
                                Array.Resize<string>(ref names, slen);
                            }
                            names[cnt++] = cfgitems[2];
                        }
                    }
                }

            strRead.Close();
            Array.Resize<string>(ref names, cnt);
            return names;
        }
    }
}     
