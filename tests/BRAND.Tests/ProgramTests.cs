/*
 * Starts the whole program on its own STA thread and checks its forms from the test thread. Each
 * Titrette writes an environment file, points the registry's Configuration and Path values at it
 * and calls the private Program.Main by reflection. It then blocks until the manager window exists
 * and shows at least one row. Every later look at a control goes through On, which runs the call
 * on the form's thread with Invoke. Exit closes the instrument windows, presses the exit button
 * and waits for Main to return, and the tests read the saved file only after that. Dispose
 * restores the current directory and deletes the test folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BRAND;
using Microsoft.Win32;
using Xunit;

namespace BRAND.Tests
{
    /// <summary>
    /// Runs the program as Program.Main starts it, with the installer's registry values in a
    /// Mono registry of its own, and drives the instrument manager's controls on its thread.
    /// </summary>
    public class Titrette : IDisposable
    {
        /// <summary>
        /// Every instance has its own folder with a new GUID in its name, so environment and log
        /// files from different tests don't mix.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "titrette" + Guid.NewGuid().ToString("N"));
        public readonly string EvmFile;
        public readonly FrmLoungeApp Lounge;
        private readonly Thread m_Thread;
        /// <summary>
        /// Restored in Dispose, so a change of working directory during a run does not carry over
        /// to the next test.
        /// </summary>
        private readonly string m_OldDirectory = Directory.GetCurrentDirectory();

        public Titrette(string workingDir, params string[] evmLines) : this(workingDir, new string[0], evmLines)
        {
        }

        public Titrette(string workingDir, string[] args, params string[] evmLines)
        {
            Directory.CreateDirectory(Folder);
            EvmFile = Path.Combine(Folder, "Devices.Evm");
            File.WriteAllLines(EvmFile, evmLines);
            // Mono keeps its registry under this path, so it must be set before the SetValue
            // calls. Every instance shares this one folder and overwrites the same two values.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "titrette-registry"));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRAND\Titrette", "Configuration", EvmFile);
            // A null working directory falls back to the test folder.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\BRAND\Titrette", "Path", workingDir ?? Folder);

            MethodInfo main = typeof(FrmLoungeApp).Assembly.GetType("BRAND.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The argument array is wrapped in an object array so that Main receives it as its
            // single string-array parameter.
            m_Thread = new Thread(() => main.Invoke(null, new object[] { args }));
            m_Thread.SetApartmentState(ApartmentState.STA);
            m_Thread.Start();
            // The constructor returns only once the form is in OpenForms, has a window handle
            // (which Invoke needs) and lists at least one device. A test whose file lists no
            // devices therefore relies on the program adding one by itself.
            WaitFor(() => Application.OpenForms.OfType<FrmLoungeApp>().Any());
            Lounge = Application.OpenForms.OfType<FrmLoungeApp>().First();
            WaitFor(() => Lounge.IsHandleCreated);
            WaitFor(() => On(() => List.Items.Count > 0));
        }

        public static string Device(string name, string com, uint flags, string dir)
        {
            // For example Device("A", "COM5", 0, ".") gives
            // BDiv;1;A;COM5;SNA;NV25;0.000;;0;.;A.Ptk;-1;-1. The last two fields are the window
            // position, which InstrumentWindowTests replaces with 400;350.
            return "BDiv;1;" + name + ";" + com + ";SN" + name + ";NV25;0.000;;" + flags + ";" + dir + ";" + name + ".Ptk;-1;-1";
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 400 times at 50 ms, about 20 seconds. The assertion that follows checks
            // once more, so a condition that never becomes true fails the test.
            for (int i = 0; i < 400 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        public T On<T>(Func<T> action)
        {
            return (T)Lounge.Invoke(action);
        }

        public T Control<T>(string name) where T : Control
        {
            // Searches nested controls too and takes the first match. A name that does not exist
            // throws an index error.
            return (T)Lounge.Controls.Find(name, true)[0];
        }

        public ListView List
        {
            get { return Control<ListView>("LvDevices"); }
        }

        public string[] Rows()
        {
            // Each row becomes text, then the first and second subitems joined by bars, for
            // example SNA|A|A.Ptk.
            return On(() => List.Items.Cast<ListViewItem>().Select(item => item.Text + "|" + item.SubItems[1].Text + "|" + item.SubItems[2].Text).ToArray());
        }

        public FrmBrandBDiv[] Instruments()
        {
            return On(() => Application.OpenForms.OfType<FrmBrandBDiv>().ToArray());
        }

        public void Click(string button)
        {
            // Returns 0 only because On needs a result type.
            On(() => { Control<Button>(button).PerformClick(); return 0; });
        }

        /// <summary>Closes the instrument windows, then the program with its exit button.</summary>
        public void Exit()
        {
            foreach (FrmBrandBDiv instrument in Instruments())
                On(() => { instrument.Close(); return 0; });
            Click("BtnExitProgram");
            // Main must return within 10 seconds of the exit click, and this is also when the
            // program's saving of the file has finished.
            Assert.True(m_Thread.Join(10000));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(m_OldDirectory);
            Directory.Delete(Folder, true);
        }
    }

    public class ProgramTests
    {
        private const string Header = "BRAND - Environment V1.00";

        [Fact]
        public void ListShowsDevicesOfFile()
        {
            using (Titrette app = new Titrette(null, new[] { "", "-" }, Header, "0", Titrette.Device("A", "COM5", 0, "."), Titrette.Device("B", "COM6", 0, ".")))
            {
                Assert.Equal(new[] { "SNA|A|A.Ptk", "SNB|B|B.Ptk" }, app.Rows());
                // Both devices have flags 0, and no instrument window is open after start.
                Assert.Empty(app.Instruments());

                string other = Path.Combine(app.Folder, "Other.Evm");
                File.WriteAllLines(other, new[] { Header, "0", Titrette.Device("C", "COM7", 0, ".") });
                // Runs on the UI thread and replaces the listed devices with those of the second
                // file.
                app.On(() => app.Lounge.LoadEnvironment(other));
                Assert.Equal(new[] { "SNC|C|C.Ptk" }, app.Rows());
                app.Exit();
            }
        }

        [Fact]
        public void EmptyFileGetsTitrette1()
        {
            using (Titrette app = new Titrette(null, Header))
            {
                // A file with only the header gets one device, Titrette1, with an empty serial and
                // an open window. On exit it is saved with the port none.
                Assert.Equal(new[] { "|Titrette1|Titrette1.Ptk" }, app.Rows());
                Assert.Equal("Titrette1", app.Instruments().Single().m_MyCfg.Name);
                app.Exit();
                Assert.Contains(File.ReadAllLines(app.EvmFile), line => line.StartsWith("BDiv;1;Titrette1;none;"));
            }
        }

        [Fact]
        public void AddNamesSmallestFreeTitrette()
        {
            using (Titrette app = new Titrette(null, Header, "0", Titrette.Device("Titrette1", "COM5", 0, "."), Titrette.Device("Titrette3", "COM6", 0, ".")))
            {
                app.Click("BtnNewDevice");
                // With Titrette1 and Titrette3 taken, the new device gets Titrette2, the smallest
                // free number, and is appended as the third row.
                Assert.Equal("|Titrette2|Titrette2.Ptk", app.Rows()[2]);
                Assert.Equal("Titrette2", app.Instruments().Single().Text);
                app.Exit();
            }
        }

        [Fact]
        public void RemoveTakesMarkedRowsOutOfListAndFile()
        {
            using (Titrette app = new Titrette(null, Header, "0", Titrette.Device("A", "COM5", 0, "."), Titrette.Device("B", "COM6", 0, "."), Titrette.Device("C", "COM7", 0, ".")))
            {
                // Rows 0 and 2, A and C, are selected together, so one click removes both.
                app.On(() => app.List.Items[0].Selected = app.List.Items[2].Selected = true);
                app.Click("BtnRemoveDevice");
                Assert.Equal(new[] { "SNB|B|B.Ptk" }, app.Rows());
                app.Exit();
                // After exit the file holds the header, the flags line and B's line unchanged.
                Assert.Equal(new[] { Header, "0", Titrette.Device("B", "COM6", 0, ".") }, File.ReadAllLines(app.EvmFile));
            }
        }

        [Fact]
        public void EmptyComPortShowsNotConnected()
        {
            using (Titrette app = new Titrette(null, Header, "0", Titrette.Device("A", "", (uint)CfgFlag.CFG_AUTO_OPEN, ".")))
            {
                Label connection = (Label)app.Instruments().Single().Controls.Find("LblConnection", true)[0];
                // Polled because the label gets its text only after the window tries to open the
                // empty port.
                Titrette.WaitFor(() => app.On(() => connection.Text).StartsWith("Not connected ()"));
                app.Exit();
            }
        }

        [Fact]
        public void CheckBoxesSetFlagsInSavedFile()
        {
            using (Titrette app = new Titrette(null, Header, "0", Titrette.Device("A", "COM5", 0, ".")))
            {
                app.On(() => app.Control<CheckBox>("ChkToolTipsOff").Checked = true);
                // Ticking the box does not write the file by itself. The flags line changes only
                // in the save on exit.
                Assert.Equal("0", File.ReadAllLines(app.EvmFile)[1]);
                app.Exit();
                // ChkToolTipsOff saves 2 and, in the second run, ChkStartMinimized saves 1.
                Assert.Equal("2", File.ReadAllLines(app.EvmFile)[1]);
            }
            using (Titrette app = new Titrette(null, Header, "0", Titrette.Device("A", "COM5", 0, ".")))
            {
                app.On(() => app.Control<CheckBox>("ChkStartMinimized").Checked = true);
                app.Exit();
                Assert.Equal("1", File.ReadAllLines(app.EvmFile)[1]);
            }
        }
    }

    public class InstrumentWindowTests : IClassFixture<StandIn>
    {
        private readonly StandIn m_StandIn;

        /// <summary>
        /// xUnit builds the StandIn once and passes the same instance to every test of this class.
        /// </summary>
        public InstrumentWindowTests(StandIn standIn)
        {
            m_StandIn = standIn;
        }

        [Fact]
        public void ZeroDoubleClickReachesWindowAndLogFile()
        {
            uint flags = (uint)(CfgFlag.CFG_AUTO_OPEN | CfgFlag.CFG_KBUF_SERNO | CfgFlag.CFG_COL_SEMI);
            // The position fields are replaced with 400;350, and the working directory is the
            // fixture's folder, which is also where the log file is expected.
            using (Titrette app = new Titrette(m_StandIn.Folder, "BRAND - Environment V1.00", "0", Titrette.Device("T", "COM3", flags, m_StandIn.Folder).Replace(";-1;-1", ";400;350")))
            {
                // The first column changes from the file's SNT to 12A3456789 once that serial
                // comes in over COM3.
                Titrette.WaitFor(() => app.Rows()[0] == "12A3456789|T|T.Ptk");
                ListBox volumes = (ListBox)app.Instruments().Single().Controls.Find("LstVolumes", true)[0];
                Assert.Equal(new System.Drawing.Point(400, 350), app.On(() => app.Instruments().Single().DesktopLocation));

                // After the two strings are typed, the window's list gets one volume entry, shown
                // with three decimals. The log file gets a matching line of the serial, a
                // semicolon and the volume.
                m_StandIn.Type("v 3.21");
                m_StandIn.Type("z");
                Titrette.WaitFor(() => app.On(() => volumes.Items.Count) == 1);
                Assert.Equal("3.210 ml", app.On(() => volumes.Items[0].ToString()));
                Assert.Equal(new[] { "12A3456789;3.210" }, File.ReadAllLines(Path.Combine(m_StandIn.Folder, "T.Ptk")));
                app.Exit();
            }
        }
    }
}
