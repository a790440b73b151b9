/*
 * Starts the application only when no other process with "Titrette" in its name has a main window;
 * otherwise it brings that window forward and quits. It then reads the configuration file and the
 * working directory from the 32-bit registry key, falling back to the Wow6432Node key, and stores
 * them and the chosen key in static fields. Any failed or empty read shows a message box and ends
 * Main before the form is created. The main form then receives the command-line arguments.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace BRAND
{
	internal static class Program
	{
        /// <summary>
        /// Main sets this to whichever of the two keys held the Configuration value, and the later
        /// Path read uses it.
        /// </summary>
        public static string RegKey = String.Empty;
        public const string RegKey32 = @"HKEY_LOCAL_MACHINE\Software\BRAND\Titrette";
        public const string RegKey64 = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\BRAND\Titrette";
        public static int OpenedDevicesCount = 0;
        public static bool m_Administration = false;
        public static string m_DeviceName;
        public static string m_ConfigFile;
        public static string m_WorkingDir;
      
        
        /// <summary>
        /// Bringt das angegebene Fenster in den Vordergrund.
        /// Documentation found at http://msdn.microsoft.com/en-us/library/ms633539(VS.85).aspx
        /// </summary>
        /// <param name="hWnd">Das Handle auf das Fenster.</param>
        /// <returns>true wenn es geklappt hat oder false bei Fehlern.</returns>
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd );
        
        /// <summary>
        /// Setzt ein Fenster auf den angegebenen Wert.
        /// Documentation found at http://msdn.microsoft.com/en-us/library/ms633548(VS.85).aspx
        /// </summary>
        /// <param name="hWnd">Das Handle auf das Fenster.</param>
        /// <param name="Modus">Der modus auf den man das Fenster umstellen will.</param>
        /// <returns>true wenn es geklappt hat oder false bei Fehlern.</returns>
        [DllImport("USER32.DLL")]
        public static extern bool ShowWindow( IntPtr hWnd, int Modus );
        
        /// <summary>
        /// Prüft ob das angegebene Fenster minimiert ist.
        /// Documentation found at http://msdn.microsoft.com/en-us/library/ms633516(VS.85).aspx
        /// </summary>
        /// <param name="hWnd">Das Handle auf das Fenster.</param>
        /// <returns>true wenn minimiert oder false wenn nicht.</returns>
        [DllImport("USER32.DLL")]
        public static extern bool IsIconic( IntPtr hWnd );
		
		/// <summary>
		/// Windows Forms needs the main thread to be in a single-threaded apartment, which this
		/// attribute gives Main.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
            // Nachschauen ob unser Fenster bereits offen ist.
            System.Diagnostics.Process[] AllProcess   = System.Diagnostics.Process.GetProcesses();
            IntPtr                       ProcessHandle;
            // The first matching process ends the search, and any name that merely contains the
            // text counts as a match.
            for( int     Index = 0; Index  < AllProcess.Length; Index++ )
            {
                ProcessHandle = AllProcess[ Index ].MainWindowHandle;
                // The current process has no form yet, so its MainWindowHandle is zero and it
                // never matches itself. SetForegroundWindow is called inside the condition, so a
                // window that cannot be brought forward is skipped and the search goes on.
                if (
                    ProcessHandle != IntPtr.Zero 
                    && AllProcess[ Index ].ProcessName.Contains("Titrette") 
                    && Program.SetForegroundWindow( ProcessHandle ) 
                ) {
                    // Only a minimized window gets ShowWindow with mode 9; the new instance exits
                    // in both cases.
                    if( Program.IsIconic( ProcessHandle ) )
                    {
                        Program.ShowWindow( ProcessHandle, 9 );
                    }
                    return;
                }
            }

			try
			{
                // Registry.GetValue returns null when the key is missing and the "" default when
                // only the value is missing. So null here means the 32-bit key is absent, and the
                // Wow6432Node key is tried.
                m_ConfigFile  = (string)Registry.GetValue(RegKey32, "Configuration", "");
                if (m_ConfigFile == null)
                {
                    RegKey = RegKey64;
                    m_ConfigFile = (string)Registry.GetValue(RegKey, "Configuration", "");
                }
                else
                {
                    RegKey = RegKey32;
                }
			}
			catch (System.Security.SecurityException)
			{
				
				MessageBox.Show("Your User-Account has no right to read the registry-key.\nPlease ask your system administrator for help!", "Northwind - Titrette Software", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
			}
			catch (System.Exception nixAhnung)
			{
				
				// A value stored as a non-string type makes the cast throw and ends up here.
				MessageBox.Show("Something is wrong with your registry!\nRepairing the installation might solve this\nproblem!\n" + nixAhnung.Message, "Northwind - Titrette Software", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
			}
			
			// Catches both a missing value (the "" default) and a missing Wow6432Node key (null).
			if (string.IsNullOrEmpty(m_ConfigFile))
			{
				MessageBox.Show("Something is wrong with your registry!\nRepairing the installation might solve this\nproblem!\n", "Northwind - Titrette Software", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
			}

            try
            {
                // Read from the same key that held Configuration, so both values come from one
                // registry view.
                m_WorkingDir = (string)Registry.GetValue(RegKey, "Path", "");
            }
            catch (System.Security.SecurityException)
            {

                MessageBox.Show("Your User-Account has no right to read the registry-key.\nPlease ask your system administrator for help!", "Northwind - Titrette Software", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            catch (System.Exception nixAhnung)
            {

                MessageBox.Show("Something is wrong with your registry!\nRepairing the installation might solve this\nproblem!\n" + nixAhnung.Message, "Northwind - Titrette Software", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (string.IsNullOrEmpty(m_WorkingDir))
            {
                MessageBox.Show("Something is wrong with your registry!\nRepairing the installation might solve this\nproblem!\n", "Northwind - Titrette Software", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

			// Main always starts outside administration mode and never turns it on.
			m_Administration = false;
			Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks until the form closes. By the time the form is built, all the static
            // fields above are filled.
            Application.Run(new FrmLoungeApp(args));
		}
	}
}
