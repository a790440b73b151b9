/*
 * Runs BrandBDivDevice against a process from the stubs folder that serves a link named COM3 in a
 * temporary folder. StandIn owns that process and folder, feeds it typed lines through standard
 * input, and pauses or resumes it with signals. xUnit shares one StandIn per test class, while
 * each DeviceTests test gets a new instance that connects in its constructor and disconnects in
 * Dispose. SilentDeviceTests pauses the process to check that WaitReady gives up.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BRAND;
using Xunit;

namespace BRAND.Tests
{
    /// <summary>
    /// Starts the device stand-in on a fresh link named COM3 in a folder of its own, which
    /// becomes the current directory, as Mono opens Connect("COM3") there.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// Resolved once, by FindStubs, for all fixtures.
        /// </summary>
        public static readonly string Stubs = FindStubs();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each fixture gets a folder of its
        /// own.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bdiv" + Guid.NewGuid().ToString("N"));
        private readonly Process m_Process;
        /// <summary>
        /// Captured when the fixture is built, before the constructor switches directories, and
        /// restored in Dispose.
        /// </summary>
        private readonly string m_OldDirectory = Directory.GetCurrentDirectory();

        private static string FindStubs()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries one parent at a time; TrimEnd('/') drops the
            // trailing separator so GetDirectoryName returns the parent rather than the same
            // folder.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, "stubs");
        }

        public StandIn()
        {
            Directory.CreateDirectory(Folder);
            // The arguments give the link name and the serial number the process reports;
            // GetsSerialNumberAndTypedVolume expects that number back.
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Stubs, "bdiv-standin"), "COM3 12A3456789");
            start.WorkingDirectory = Folder;
            start.UseShellExecute = false;
            // Redirected so Type can send lines to the process.
            start.RedirectStandardInput = true;
            m_Process = Process.Start(start);
            // Polls every 10 ms, with no time limit, until the process has created the link.
            while (!File.Exists(Path.Combine(Folder, "COM3")))
                Thread.Sleep(10);
            // Switched only after the link exists, so a Connect right after construction finds it.
            Directory.SetCurrentDirectory(Folder);
        }

        /// <summary>What a person does at the device.</summary>
        public void Type(string line)
        {
            m_Process.StandardInput.WriteLine(line);
            // Flush sends the line at once rather than leaving it in the writer's buffer.
            m_Process.StandardInput.Flush();
        }

        public void Signal(string signal)
        {
            // Runs the kill command and waits for it, e.g. Signal("STOP") runs kill -STOP with the
            // process id.
            Process.Start("kill", "-" + signal + " " + m_Process.Id).WaitForExit();
        }

        public void Dispose()
        {
            // Undoes the constructor in reverse: directory back, process killed and awaited, then
            // the folder and its contents deleted.
            Directory.SetCurrentDirectory(m_OldDirectory);
            m_Process.Kill();
            m_Process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    public class DeviceTests : IClassFixture<StandIn>, IDisposable
    {
        private readonly StandIn m_StandIn;
        /// <summary>
        /// A new device for every test, since xUnit builds a new test class instance each time.
        /// </summary>
        private readonly BrandBDivDevice m_Device = new BrandBDivDevice();

        public DeviceTests(StandIn standIn)
        {
            m_StandIn = standIn;
            // A failed connect fails the test already during construction.
            Assert.Equal(BrandPort.OpenError.ERR_NONE, m_Device.Connect("COM3"));
        }

        public void Dispose()
        {
            m_Device.Disconnect();
        }

        [Fact]
        public void ConnectsAndDisconnects()
        {
            Assert.True(m_Device.IsConnected);
            m_Device.Disconnect();
            Assert.False(m_Device.IsConnected);
            Assert.Equal(BrandPort.OpenError.ERR_NONE, m_Device.Connect("COM3"));
            // A fresh device given the name "TTY3" is refused with ERR_PORT.
            Assert.Equal(BrandPort.OpenError.ERR_PORT, new BrandBDivDevice().Connect("TTY3"));
        }

        [Fact]
        public void GetsSerialNumberAndTypedVolume()
        {
            string serial;
            double volume;
            m_Device.GetSerialNumber(out serial);
            Assert.Equal("12A3456789", serial);

            // The typed line makes the process report 12.345, which the out overload of
            // GetTitrationVolume then returns.
            m_StandIn.Type("v 12.345");
            m_Device.GetTitrationVolume(out volume);
            Assert.Equal(12.345, volume);
        }

        [Fact]
        public void SetsReadBack()
        {
            double ucal;
            m_Device.WaitReady();
            m_Device.SetUCAL(-12);
            m_Device.WaitReady();
            m_Device.GetUCAL(out ucal);
            // Compared to six decimal places, so floating point noise below that does not fail the
            // test.
            Assert.Equal(24.988, ucal, 6);

            m_Device.SetAPO(10);
            m_Device.SetDeviceType("NV50");
            m_Device.SetDecimals(3);
            BrandBDivDevice.BDivConstants c = m_Device.Constants;
            // After these three setters the constants report APO value 10, type name "NV50" and
            // index 2, and GetTypeAndDP returns 50.
            Assert.Equal(10, c.APOmin);
            Assert.Equal("NV50", c.NVml);
            Assert.Equal(2, c.NVindex);
            UInt32 type;
            m_Device.GetTypeAndDP(out type);
            Assert.Equal(50u, type);
        }

        [Fact]
        public void MemoryAndBrandRomReadBack()
        {
            string serial;
            m_Device.WriteBrandSerialNumber("12A3456789");
            // The later serial is read back in between, but after GetMemory and SetFlash the
            // serial read back is again the one written before SetMemory.
            m_Device.SetMemory(0x0100, 11);
            m_Device.WriteBrandCalDate("2026-12-13");
            m_Device.WriteBrandSerialNumber("ROM0000002");
            m_Device.WaitReady();
            m_Device.GetSerialNumber(out serial);
            Assert.Equal("ROM0000002", serial);
            // TrimEnd removes NUL padding from the stored date before comparing.
            Assert.Equal("2026-12-13", m_Device.Constants.BCalDate.TrimEnd('\0'));

            m_Device.GetMemory(0x0100, 11);
            m_Device.SetFlash(0x8004, 11);
            m_Device.WaitReady();
            m_Device.GetSerialNumber(out serial);
            Assert.Equal("12A3456789", serial);
        }

        [Fact]
        public void ZeroDoubleClickRaisesNewAction()
        {
            // The handler runs on another thread, so the result comes back through a captured
            // variable and a ManualResetEvent.
            ManualResetEvent seen = new ManualResetEvent(false);
            double volume = 0;
            m_Device.NewAction += (s, e) =>
            {
                if (e.EventType == BrandBDivDevice.BDivCallback.CB_ZeroDblClick)
                {
                    volume = e.dValue;
                    seen.Set();
                }
            };
            m_StandIn.Type("v 4.5");
            // The "z" line leads to a CB_ZeroDblClick event carrying the volume typed before it,
            // 4.5; the wait is bounded at 5000 ms.
            m_StandIn.Type("z");
            Assert.True(seen.WaitOne(5000));
            Assert.Equal(4.5, volume);
        }

        [Fact]
        public void SecondPortParsesWhileFirstDeviceHandlesEvent()
        {
            ManualResetEvent inHandler = new ManualResetEvent(false), release = new ManualResetEvent(false);
            // Blocks the first device's event handler until release is set, for up to 5 seconds.
            m_Device.NewAction += (s, e) =>
            {
                if (e.EventType == BrandBDivDevice.BDivCallback.CB_ZeroDblClick)
                {
                    inHandler.Set();
                    release.WaitOne(5000);
                }
            };
            // The second StandIn makes its own folder current, so the next Connect("COM3") opens
            // the second link; its Dispose switches back to the first folder.
            using (StandIn second = new StandIn())
            {
                BrandBDivDevice other = new BrandBDivDevice();
                Assert.Equal(BrandPort.OpenError.ERR_NONE, other.Connect("COM3"));
                m_StandIn.Type("z");
                Assert.True(inHandler.WaitOne(5000));
                // While the first handler is still blocked, the second device must still parse and
                // return this volume.
                second.Type("v 1.5");
                double volume;
                other.GetTitrationVolume(out volume);
                // Released before the assertion, so the blocked handler ends even if the volume
                // check fails.
                release.Set();
                other.Disconnect();
                Assert.Equal(1.5, volume);
            }
        }
    }

    /// <summary>
    /// A separate class gets its own StandIn, so pausing that process does not affect DeviceTests.
    /// </summary>
    public class SilentDeviceTests : IClassFixture<StandIn>
    {
        private readonly StandIn m_StandIn;

        public SilentDeviceTests(StandIn standIn)
        {
            m_StandIn = standIn;
        }

        [Fact]
        public void WaitReadyFailsAfterWatchdogTime()
        {
            BrandBDivDevice device = new BrandBDivDevice();
            Assert.Equal(BrandPort.OpenError.ERR_NONE, device.Connect("COM3"));
            // STOP pauses the process, so the device's requests get no answer.
            m_StandIn.Signal("STOP");
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                device.GetTitrationVolume();
                // WaitReady must give up with false after at least 350 ms and within 3000 ms.
                Assert.False(device.WaitReady());
                Assert.InRange(watch.ElapsedMilliseconds, 350, 3000);
            }
            finally
            {
                // In finally, so the process runs again and the device disconnects even when an
                // assertion fails.
                m_StandIn.Signal("CONT");
                device.Disconnect();
            }
        }
    }
}
