/*
 * Tests for the instrument library's building blocks, called directly without a running program:
 * the byte FIFO, the parsing and writing of one device config line, the environment file that
 * lists devices, culture-independent number parsing, and the byte-by-byte receive parser. Each
 * parser test feeds bytes one at a time into Parse1Byte and reads the result through NewAction and
 * WaitReady. Test parallelization is turned off for the whole assembly, so no two test classes run
 * at once. The culture switch here and the registry, current directory and Application.OpenForms
 * used by the program tests are shared across the process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using BRAND;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRAND.Tests
{
    public class FiFoBufferTests
    {
        [Fact]
        public void KeepsOrderAcrossWrapAround()
        {
            // With a capacity of 3, the writes of 3 and 4 after one read leave three items in the
            // buffer and make the write position pass the end of the storage, so the reads check
            // the order across that wrap.
            FiFoBuffer fifo = new FiFoBuffer(3);
            fifo.FiFoWrite(1);
            fifo.FiFoWrite(2);
            Assert.Equal(1, fifo.FiFoRead());
            fifo.FiFoWrite(3);
            fifo.FiFoWrite(4);
            Assert.Equal(new byte[] { 2, 3, 4 }, new[] { fifo.FiFoRead(), fifo.FiFoRead(), fifo.FiFoRead() });
            // Reading every written byte brings the count back to zero.
            Assert.Equal(0, fifo.FiFoCount);
        }

        [Fact]
        public void ReadingEmptyAndWritingFullThrow()
        {
            FiFoBuffer fifo = new FiFoBuffer(1);
            // A failed read on an empty buffer and a failed write on a full one both throw, and
            // the assertion that follows shows the rejected write leaves the stored 7 in place.
            Assert.ThrowsAny<Exception>(() => fifo.FiFoRead());
            fifo.FiFoWrite(7);
            Assert.ThrowsAny<Exception>(() => fifo.FiFoWrite(8));
            Assert.Equal(7, fifo.FiFoRead());
        }

        [Fact]
        public void OverflowingBulkWriteKeepsWhatFitted()
        {
            FiFoBuffer fifo = new FiFoBuffer(2);
            // The bulk write of 3 bytes into a capacity of 2 throws only after 5 and 6 are stored,
            // so the buffer is left full instead of being rolled back.
            Assert.ThrowsAny<Exception>(() => fifo.FiFoWrite(new byte[] { 5, 6, 7 }, 3));
            Assert.Equal(2, fifo.FiFoCount);
            Assert.Equal(5, fifo.FiFoRead());
            Assert.Equal(6, fifo.FiFoRead());
        }
    }

    public class BDivCfgTests
    {
        [Fact]
        public void WriteCfgReadsBackEqual()
        {
            BDivCfg cfg = new BDivCfg();
            cfg.Name = "Lab 2";
            cfg.COMx = "COM4";
            cfg.SerialNo = "12A3456789";
            cfg.Type = "NV25";
            cfg.AdjustmentValue = -0.012;
            cfg.NextAdjustment = "12-2027";
            cfg.Flags = 8192;
            cfg.LogFileName = "Lab2.Ptk";
            cfg.Position = new System.Drawing.Point(40, 60);

            // Round trip: WriteCfg turns every field into one line, the string constructor parses
            // it, and CompareTo is expected to report the parsed copy equal to the original,
            // including the negative adjustment value and the position.
            Assert.True(new BDivCfg(cfg.WriteCfg()).CompareTo(cfg));
        }

        [Theory]
        [InlineData("BDiv;1;Name;COM4")]
        [InlineData("HSe;1;Name;COM4;;;0.000;;0;dir;log;1;2")]
        [InlineData("BDiv;2;Name;COM4;;;0.000;;0;dir;log;1;2")]
        public void ForeignLineKeepsDefaults(string line)
        {
            // Three lines the parser must ignore: too few fields, a type tag other than BDiv, and
            // version 2. In each case the result must compare equal to a default-constructed
            // config.
            Assert.True(new BDivCfg(line).CompareTo(new BDivCfg()));
        }
    }

    public class BrandConfigTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own instance of this class and so its own folder name. Dispose
        /// deletes the folder recursively after each test.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "brandcfg" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// Builds a config where only the name and type are set and every other field keeps its
        /// default.
        /// </summary>
        private BDivCfg Device(string name, string type)
        {
            BDivCfg cfg = new BDivCfg();
            cfg.Name = name;
            cfg.Type = type;
            return cfg;
        }

        [Fact]
        public void MissingFileIsCreatedWithHeader()
        {
            string file = Path.Combine(m_Dir, "sub", "New.Evm");
            BrandConfig config = new BrandConfig();

            // For a missing file the load returns 0 devices and sets no error. It also creates the
            // missing sub folder and a file that contains only the header line.
            Assert.Equal(0, config.LoadConfiguration(file));
            Assert.Null(config.ErrorString);
            Assert.Equal(0, config.DeviceCount);
            Assert.Equal(new[] { BDivCfg.EvmHeader }, File.ReadAllLines(file));
        }

        [Fact]
        public void ForeignFileIsRefused()
        {
            Directory.CreateDirectory(m_Dir);
            string file = Path.Combine(m_Dir, "Other.Evm");
            File.WriteAllText(file, "something else\n0\n");
            BrandConfig config = new BrandConfig();

            // A first line other than the header makes the load fail. It sets ErrorString and
            // leaves no file name behind, so the save without a path has nowhere to write and
            // returns false.
            Assert.Equal(0, config.LoadConfiguration(file));
            Assert.NotNull(config.ErrorString);
            Assert.Null(config.ConfigFileFullName);
            Assert.False(config.SaveConfiguration());
        }

        [Fact]
        public void SavedConfigurationLoadsBack()
        {
            string file = Path.Combine(m_Dir, "Devices.Evm");
            BrandConfig config = new BrandConfig();
            config.LoadConfiguration(file);
            // The flags value is stored on its own line after the header, and the assertion that
            // follows the reload checks that it is read back.
            config.m_EvmFlags = 3;
            config.AddDevice(Device("A", "NV10"));
            config.AddDevice(Device("B", "NV50"));
            Assert.True(config.SaveConfiguration());

            BrandConfig loaded = new BrandConfig();
            Assert.Equal(2, loaded.LoadConfiguration(file));
            Assert.Equal(3, loaded.m_EvmFlags);
            Assert.True(loaded.GetDevice(0).CompareTo(config.GetDevice(0)));
            Assert.True(loaded.GetDevice(1).CompareTo(config.GetDevice(1)));

            string before = File.ReadAllText(file);
            loaded.m_EvmFlags = 0;
            // With false as the second argument the save returns false and leaves the file exactly
            // as it was, even though the flags changed.
            Assert.False(loaded.SaveConfiguration(file, false));
            Assert.Equal(before, File.ReadAllText(file));
        }

        [Fact]
        public void DeviceListKeepsOrder()
        {
            BrandConfig config = new BrandConfig();
            // Adding a device before any file is loaded is refused.
            Assert.False(config.AddDevice(Device("X", "")));
            config.LoadConfiguration(Path.Combine(m_Dir, "List.Evm"));
            BDivCfg a = Device("A", ""), b = Device("B", ""), c = Device("C", "");
            config.AddDevice(a);
            config.AddDevice(b);
            config.AddDevice(c);
            // The handle is set after b was added, and IndexFromHandle still finds it at index 1.
            // This shows the list holds the added objects themselves, which Assert.Same confirms
            // for c.
            b.Handle = new IntPtr(42);

            Assert.Equal(1, config.IndexFromHandle(new IntPtr(42)));
            Assert.Equal(-1, config.IndexFromHandle(new IntPtr(43)));
            // After A is removed the list is B, C. Index 2 is then out of range for removal, for
            // update and for GetDevice, which returns null instead of throwing. Updating index 0
            // with a puts A in B's place.
            Assert.True(config.RemoveDevice(0));
            Assert.False(config.RemoveDevice(2));
            Assert.Same(c, config.GetDevice(1));
            Assert.True(config.UpdateDevice(0, a));
            Assert.False(config.UpdateDevice(2, a));
            Assert.Equal(new[] { "A", "C" }, new[] { config.GetDevice(0).Name, config.GetDevice(1).Name });
            Assert.Null(config.GetDevice(2));
        }

        [Fact]
        public void ReadDeviceNamesFiltersByType()
        {
            Directory.CreateDirectory(m_Dir);
            string file = Path.Combine(m_Dir, "Mixed.Evm");
            // The file mixes a BDiv line, a line of another type and a line too short to hold a
            // name, after the header and the flags line.
            File.WriteAllLines(file, new[] { BDivCfg.EvmHeader, "0", Device("Burette", "NV25").WriteCfg(),
                "HSe;1;Pipette;COM2;;;0.000;;0;dir;log;1;2", "short;line" });
            BrandConfig config = new BrandConfig();
            config.LoadConfiguration(file);

            Assert.Equal(new[] { "Burette" }, config.ReadDeviceNames("BDiv"));
            // An empty type filter returns the names of every line long enough to hold one,
            // whatever its type. The short line is skipped in both cases.
            Assert.Equal(new[] { "Burette", "Pipette" }, config.ReadDeviceNames(""));
        }
    }

    public class BrandUtilitiesTests
    {
        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        [InlineData("fr-FR")]
        public void ToDoubleTakesPointAndComma(string culture)
        {
            // The thread culture is set to cultures that use a decimal point and ones that use a
            // comma, and the finally block puts the old culture back for later tests on this
            // thread.
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            try
            {
                Assert.Equal(1.25, BrandUtilities.ToDouble("1.25"));
                Assert.Equal(1.25, BrandUtilities.ToDouble("1,25"));
                // Text that is not a number yields 0.0 instead of throwing.
                Assert.Equal(0.0, BrandUtilities.ToDouble("no number"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }
    }

    public class ReceiveParserTests
    {
        private readonly BrandBDivDevice m_Device = new BrandBDivDevice();
        private BrandBDivDevice.BDivCallback m_Type;
        private double m_Value;

        public ReceiveParserTests()
        {
            // The port gets a back reference to the device, so bytes the parser receives can reach
            // this device's NewAction. The handler keeps the last event type and value for the
            // assertions.
            m_Device.IoPort = new BrandPort();
            m_Device.IoPort.Device = m_Device;
            m_Device.NewAction += (s, e) => { m_Type = e.EventType; m_Value = e.dValue; };
            // Issues a titration-volume get, which the first reply in
            // GetReplyRaisesNewActionWithValue answers.
            m_Device.GetTitrationVolume();
        }

        private void Feed(params byte[] bytes)
        {
            foreach (byte b in bytes)
                m_Device.Parse1Byte(b);
        }

        // ACK, STX, code, '=', data, ETX, BCC and RDY as the device answers a get
        private void Reply(string frame, int bccChange)
        {
            // The block check is the XOR of ETX and every frame byte. A bccChange of 1 flips its
            // lowest bit, so the sent check no longer matches.
            byte bcc = 0x03;
            foreach (byte b in Encoding.ASCII.GetBytes(frame))
                bcc ^= b;
            Feed(0x06, 0x02);
            Feed(Encoding.ASCII.GetBytes(frame));
            Feed(0x03, (byte)(bcc ^ bccChange), 0x87);
        }

        [Fact]
        public void GetReplyRaisesNewActionWithValue()
        {
            // The data field 00003039 is hex 3039, which is 12345, and the assertion expects the
            // value 12.345.
            Reply("008=00003039", 0);

            Assert.True(m_Device.WaitReady());
            Assert.Equal(BrandBDivDevice.BDivCallback.CB_TitrationVolume, m_Type);
            Assert.Equal(12.345, m_Value);

            // A second get followed by its reply shows the parser is ready for a new frame after
            // the first one completed.
            m_Device.GetFirmware();
            Reply("001=01050203", 0);
            Assert.True(m_Device.WaitReady());
            Assert.Equal(BrandBDivDevice.BDivCallback.CB_Firmware, m_Type);
        }

        [Fact]
        public void WrongBccMakesWaitReadyFail()
        {
            Reply("008=00003039", 1);
            // The bad check is reported only to the first WaitReady call. The second returns true,
            // so reading the failure clears it.
            Assert.False(m_Device.WaitReady());
            Assert.True(m_Device.WaitReady());
        }

        [Fact]
        public void NakMakesWaitReadyFail()
        {
            // A lone NAK in place of ACK is reported as a failure.
            Feed(0x15);
            Assert.False(m_Device.WaitReady());
        }

        [Fact]
        public void OverlongFrameMakesWaitReadyFail()
        {
            Feed(0x06, 0x02);
            Feed(Encoding.ASCII.GetBytes("011="));
            // 4097 data bytes arrive with no ETX after them, and the parser is expected to report
            // that as a failure instead of waiting for the frame to end.
            Feed(Encoding.ASCII.GetBytes(new string('0', 4097)));
            Assert.False(m_Device.WaitReady());
        }

        /// <summary>
        /// The smallest subclass that lets the base class's ParseNewData run without any receive
        /// parser of a concrete device.
        /// </summary>
        private class PlainDevice : BrandDevice
        {
            public override void Timeout() { }
        }

        [Fact]
        public void BaseParseNewDataEmptiesFiFo()
        {
            PlainDevice device = new PlainDevice();
            device.IoPort = new BrandPort();
            device.IoPort.m_DevIn.FiFoWrite(new byte[] { 1, 2, 3, 4 }, 4);
            device.ParseNewData();
            // The base implementation reads all four bytes out of the input FIFO and leaves it
            // empty.
            Assert.Equal(0, device.IoPort.m_DevIn.FiFoCount);
        }
    }
}
