/*
 * Drives a BDiv device over the serial port held in the base class's IoPort, using framed ASCII
 * commands with three-digit decimal codes and arguments sent as hex text. Requests go out through
 * OutportGetCommand or OutportSetCommand, and both mark the device busy before sending.
 * ParseNewData drains received bytes into the Parse1Byte state machine, which keeps one GetCmd for
 * replies (DevIn) and one for device events (DevEvent) and checks an XOR checksum. Complete frames
 * go to ParserReady, which decodes them into private fields and the shared m_EvtArgs. The closing
 * RDY byte clears the busy flag and raises NewAction once, and WaitReady polls that flag, so the
 * blocking wrappers call WaitReady after each request before reading the decoded fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace BRAND
{
    public class BrandBDivDevice : BrandDevice
    {
        #region const

        /// <summary>
        /// NV_Types and NV_wSYSTEM are parallel arrays: the system bit at each index of NV_wSYSTEM
        /// belongs to the name at the same index, and both follow the BDivTypes values.
        /// SetDeviceType relies on this pairing, and the Constants getter looks up NVindex in
        /// NV_Types.
        /// </summary>
        public static string[] NV_Types = { "NV10", "NV25", "NV50", "NV100" };
        public static short[] NV_wSYSTEM = { 0x40, 0x01, 0x02, 0x04 };

        /// <summary>
        /// Tests bits in priority order, so the lowest-listed match does not win. NV10 is checked
        /// first, and no type bit gives an empty string.
        /// </summary>
        public static string TypBezeichner(UInt16 g_wSYSTEM)
        {
            if ((g_wSYSTEM & (int)BDivTypes.NV10) > 0) { return NV_Types[0]; }
            if ((g_wSYSTEM & (int)BDivTypes.NV25) > 0) { return NV_Types[1]; }
            if ((g_wSYSTEM & (int)BDivTypes.NV50) > 0) { return NV_Types[2]; }
            if ((g_wSYSTEM & (int)BDivTypes.NV100) > 0) { return NV_Types[3]; }
            return string.Empty;
        }

        /// <summary>
        /// Returns the nominal volume in millilitres, or in microlitres when Mikroliter is true; a
        /// word with no type bit yields 0.
        /// </summary>
        public static uint Nennvolumen(UInt16 g_wSYSTEM, bool Mikroliter)
        {
            uint u32 = 0;

            // Unlike TypBezeichner, every test runs and a later match overwrites an earlier one,
            // so with several bits set the last listed type wins: 0x41 gives "NV10" there but 25
            // here.
            if ((g_wSYSTEM & (int)BDivTypes.NV10) > 0) { u32 = 10; }
            if ((g_wSYSTEM & (int)BDivTypes.NV25) > 0) { u32 = 25; }
            if ((g_wSYSTEM & (int)BDivTypes.NV50) > 0) { u32 = 50; }
            if ((g_wSYSTEM & (int)BDivTypes.NV100) > 0) { u32 = 100; }
            if (Mikroliter == true)
            {
                // For example, NV50 with Mikroliter true gives 50 * 1000 = 50000.
                u32 *= 1000;
            }
            return u32;
        }

        /// <summary>
        /// Bit 0x10 of the system word selects three decimal places; without it, two are used.
        /// </summary>
        public static int Nachkommastellen(UInt16 g_wSYSTEM)
        {
            if ((g_wSYSTEM & 0x10) > 0) { return 3; }
            return 2;
        }

        /// <summary>
        /// Bit 0x20 of the system word reports whether variable hysteresis is set.
        /// </summary>
        public static bool VarHysterese(UInt16 g_wSYSTEM)
        {
            return (g_wSYSTEM & 0x20) > 0;
        }

        /// <summary>
        /// Values handed to NewAction subscribers in BDivEventArgs.EventType. They start at 500,
        /// apart from the device codes, and CB_NONE is restored after every RDY.
        /// </summary>
        public enum BDivCallback
        {
            CB_NONE = 0x00,
            CB_DeviceBusy = 500,
            CB_MenuChanged = 501,
            CB_ZeroDblClick = 502,
            CB_TitrationVolume = 503,
            CB_UndoVolume = 504,
            CB_Firmware = 505,
            CB_SerialNumber = 506,
            CB_UserCAL = 507,
            CB_ServiceCAL = 508,
            CB_FactoryCAL = 509,
            CB_DecimalPoints = 510,
            CB_DeviceType = 511,
            CB_AutoPowerOffTime = 512,
            CB_GoodLaboratoryPraxis = 513,
            CB_Lifespan = 514,
            CB_SettingDone = 515,
            CB_FlashConstants = 516,
            CB_GetDblClick = 517,
        }
        public enum BDivTypes
        {
            NV10 = 0x40,
            NV25 = 0x01,
            NV50 = 0x02,
            NV100 = 0x04,
        }
        /// <summary>
        /// These carry the same numbers as the event entries in BDivCodes; ParserReady compares the
        /// code of event frames against them.
        /// </summary>
        public enum BDivEvents
        {
            EVT_DEVICE_BUSY = 50, // Event
            EVT_ZERO_DBL_CLICK = 51, // Event
            EVT_MENU_CHANGED = 52, // Event
        }
        /// <summary>
        /// Key bits for SetKeyMask. KEY_ALL is the union 0x10 | 0x08 | 0x04 = 0x1C, and SetKeyMask
        /// uses it to strip any other bits.
        /// </summary>
        public enum BDivKeys
        {
            KEY_TOP = 0x0010,
            KEY_LEFT = 0x0008,
            KEY_RIGHT = 0x0004,
            KEY_ALL = 0x001C,
        }
        /// <summary>
        /// Menu identifiers compared with the first argument byte of an EVT_MENU_CHANGED frame.
        /// </summary>
        public enum BDivMenu
        {
            UserCAL = 191,
            ServiceCAL = 223,
            TypeAndDp = 239,
            AutoPowerOff = 254,
            GoodLaboratoryPraxis = 253,
            Lifetime = 247
        }
        /// <summary>
        /// Parse1Byte uses these to classify the frame in progress: ACK sets REPLY_SET, an STX
        /// after an ACK turns it into REPLY_GET, and an STX with no prior ACK marks REPLY_EVENT.
        /// </summary>
        public enum ReplyType : uint
        {
            REPLY_NONE = 0,
            REPLY_EVENT = 1,
            REPLY_GET = 2,
            REPLY_SET = 3,
        }
        /// <summary>
        /// Command codes are sent as three decimal digits by OutportSetCommand and
        /// OutportGetCommand, so every value must stay below 1000. Gets are 1 to 17, events 50 to
        /// 52 and sets 101 to 121.
        /// </summary>
        protected enum BDivCodes
        {
            GET_FIRMWARE = 1,
            GET_ERR_NUM = 2,
            GET_RSERROR = 3,
            GET_BUSY = 4,
            GET_STATE = 5,
            GET_SYSTEM = 6,
            GET_AND_ZERO = 7,
            GET_TIT_VOLUME = 8,
            GET_UNDO_VOLUME = 9,
            GET_PISTON = 10,
            GET_MEMORY = 11,
            GET_ROM_DATA = 12,
            GET_KEYS = 13,
            GET_KEY_MASK = 14,
            GET_TRANSFER = 15,
            GET_SERIALNUM = 16,
            GET_DBL_CLICK = 17,

            EVT_DEVICE_BUSY = 50, // Event
            EVT_ZERO_DBL_CLICK = 51, // Event
            EVT_MENU_SETTING = 52, // Event

            SET_KEY_MASK = 101,
            SET_BUSY = 102,
            SET_DBL_CLICK = 103,
            SET_PRESS_ZERO = 104,
            SET_FLASH = 105,
            SET_MEMORY = 106,
            SET_APO_TIME = 107,
            SET_PASS_THRU = 108,
            SET_DEV_TYPE = 109,
            SET_RS232_RESET = 110,
            SET_DEV_RESET = 111,
            SET_KEYS = 112,
            SET_FLUSH = 113,
            SET_FCAL = 114,
            SET_UCAL = 115,
            SET_GLP = 116,
            SET_DECIMALS = 117,
            SET_LIFESPAN = 118,
            SET_TRANSFER = 119,
            SET_ADJUST_WAM = 120,
            SET_HYSTERESE = 121,
        }
        #endregion

        #region Nestet-Deklarations
        /// <summary>
        /// Receive state of one frame being parsed byte by byte. Parse1Byte fills it, ParserReady
        /// reads it once the checksum matches, and ParserReset clears it.
        /// </summary>
        protected class GetCmd
        {
            public ReplyType Reply;
            /// <summary>
            /// Built from the decimal digits before '=', one digit at a time.
            /// </summary>
            public Int16 Code;
            /// <summary>
            /// Number of argument bytes stored in Arguments, which is also the write position for
            /// the next one.
            /// </summary>
            public int Count;
            /// <summary>
            /// Raw argument characters after '=', still as hex text; ReadGetArgument decodes them
            /// by byte offset.
            /// </summary>
            public byte[] Arguments;
            /// <summary>
            /// Set once '=' has been seen, so later bytes go to Arguments instead of Code.
            /// </summary>
            public bool fArgs;
            /// <summary>
            /// Set by an ACK on DevIn, so that the next STX is taken as the start of a get reply.
            /// </summary>
            public bool fACK;
            /// <summary>
            /// While set, every byte up to ETX and the checksum counts as frame content.
            /// </summary>
            public bool fSTX;
            /// <summary>
            /// Set when ETX arrives; the next byte is then compared as the checksum.
            /// </summary>
            public bool fETX;
            /// <summary>
            /// The checksum starts at ETX so it equals the XOR that includes the ETX byte.
            /// </summary>
            public byte bBCC;
            /// <summary>
            /// Resets the flags, code, count and checksum seed. An existing Arguments buffer is
            /// kept, and 2048 bytes are allocated only when there is none. Old bytes stay in the
            /// buffer, but Count restarts at 0, so new argument bytes overwrite them from the
            /// start.
            /// </summary>
            public void Clear()
            {
                fArgs = false;
                fACK = false;
                fSTX = false;
                fETX = false;
                Reply = ReplyType.REPLY_NONE;
                bBCC = (byte)BrandPort.PtkByte.ETX;
                Count = Code = 0;

                if (Arguments == null)
                {
                    Arguments = new byte[2048];
                }
                else
                {
                    Arguments.Initialize();
                }
            }

            /// <summary>
            /// The size sets the longest argument run the frame can hold; Parse1Byte raises
            /// ERR_BUFLEN when Count reaches it. DevIn gets 4096 bytes and DevEvent 256.
            /// </summary>
            public GetCmd(uint size)
            {
                Arguments = new byte[size];
                fArgs = false;
                fACK = false;
                fSTX = false;
                fETX = false;
                Reply = ReplyType.REPLY_NONE;
                bBCC = (byte)BrandPort.PtkByte.ETX;
                Count = Code = 0;
            }
        }

        /// <summary>
        /// A single instance, m_EvtArgs, is reused for every notification. ParserReady and some
        /// request methods fill it, and NewAction hands it out on RDY. Only EventType is reset
        /// afterwards, so the other fields keep values from earlier frames.
        /// </summary>
        public class BDivEventArgs : EventArgs
        {
            public BDivCallback EventType;
            public int EventTime;
            /// <summary>
            /// Menu identifier from an EVT_MENU_CHANGED frame, matching a BDivMenu value.
            /// </summary>
            public int MenuId;
            /// <summary>
            /// 16-bit value reported with a menu change.
            /// </summary>
            public int iValue;
            /// <summary>
            /// Numeric result, mostly the device integer divided by 1000, such as a volume in
            /// millilitres.
            /// </summary>
            public double dValue;
            /// <summary>
            /// Text result: the serial number, or the semicolon list built for double-click data.
            /// </summary>
            public string sValue;
        }

        /// <summary>
        /// Snapshot of device settings that the Constants getter assembles from three device
        /// replies.
        /// </summary>
        public struct BDivConstants
        {
            public string FwAAE;
            public string FwWAM;
            public string NVml;
            public string SerialNumber;
            public string PANumber;
            public string BCalDate;
            public double BCAL;
            public double FCAL;
            public double UCAL;
            public Int16 NVindex;
            public Int32 APOmin;
            public Int16 GLPm;
            public Int16 GLPy;
            public Int16 GLPm0;
            public Int16 GLPy0;
            public Int32 Lifespan;
            public Int16 HystUp;
            public Int16 HystDown;
            public Int16 HystRem;
            public bool AutoHyst;

        }
        #endregion

        #region Properties

        /// <summary>
        /// Each read runs three request-and-wait rounds: firmware (code 1), system values (code 13)
        /// and ROM data (code 12). It then copies the decoded fields into m_Constants. The results
        /// of WaitReady are not checked, so after a failed round the snapshot holds whatever the
        /// fields held before.
        /// </summary>
        public BrandBDivDevice.BDivConstants Constants
        {
            get
            {
                WaitReady();
                GetFirmware();
                WaitReady();
                GetLongTermValues();
                WaitReady();
                GetFlashConstants();
                WaitReady();
                this.m_Constants.AutoHyst = m_AutoHyst;
                this.m_Constants.HystDown = m_HystDown;
                this.m_Constants.HystUp = m_HystUp;
                this.m_Constants.HystRem = m_HystRem;
                // Firmware is shown as "V", the major number and a two-digit minor number: main 2
                // and sub 5 give "V2.05".
                this.m_Constants.FwAAE = "V" + m_FwAAE_main.ToString() + "." + m_FwAAE_sub.ToString("D2");
                this.m_Constants.FwWAM = "V" + m_FwWAM_main.ToString() + "." + m_FwWAM_sub.ToString("D2");
                // If m_Nennvolumen is 0 because no type bit is set, this becomes "NV0", which is
                // not in NV_Types, so NVindex comes out as -1.
                this.m_Constants.NVml = "NV" + m_Nennvolumen.ToString();
                // Position of NVml in NV_Types, e.g. 2 for NV50.
                this.m_Constants.NVindex = (short)Array.IndexOf(NV_Types, this.m_Constants.NVml);
                this.m_Constants.GLPm = m_GLPm;
                this.m_Constants.GLPy = m_GLPy;
                this.m_Constants.APOmin = m_APO;
                this.m_Constants.BCalDate = m_BCalDate;
                this.m_Constants.GLPm0 = m_GLPm0;
                // The device gives this year as an offset from 2000, so 25 becomes 2025; m_GLPy
                // already had 2000 added during parsing.
                this.m_Constants.GLPy0 = (short)(m_GLPy0 + 2000);
                this.m_Constants.SerialNumber = m_SerialNumber;
                this.m_Constants.PANumber = m_PANumber;
                this.m_Constants.Lifespan = m_Lifespan;
                // Calibration values are offsets in thousandths added to the nominal volume: a raw
                // -12 on an NV25 device gives 25 - 0.012 = 24.988. BCAL uses the factory value,
                // UCAL the user value and FCAL the service value.
                this.m_Constants.BCAL = (double)m_FactoryCAL / 1000 + m_Nennvolumen;
                this.m_Constants.UCAL = (double)m_UserCAL / 1000 + m_Nennvolumen;
                this.m_Constants.FCAL = (double)m_ServiceCAL / 1000 + m_Nennvolumen;
                return m_Constants;
            }
        }

        /// <summary>
        /// Setting this only changes the local copy and sends nothing; the next ROM-data reply
        /// overwrites it.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return m_SerialNumber;
            }
            set
            {
                m_SerialNumber = value;
            }
        }

        /// <summary>
        /// Raw user calibration offset in thousandths, as last read from reply code 13. The setter
        /// only changes the local copy.
        /// </summary>
        public Int16 UCAL
        {
            get
            {
                return m_UserCAL;
            }
            set
            {
                m_UserCAL = value;
            }
        }
        /// <summary>
        /// Raw service calibration offset, handled the same way as UCAL.
        /// </summary>
        public Int16 SCAL
        {
            get
            {
                return m_ServiceCAL;
            }
            set
            {
                m_ServiceCAL = value;
            }
        }
        /// <summary>
        /// Raw factory calibration offset from reply code 13, read-only here.
        /// </summary>
        public Int16 FCAL
        {
            get
            {
                return m_FactoryCAL;
            }
        }
        #endregion

        #region Deklarationen
        /// <summary>
        /// Decides what a code 13 reply copies into m_EvtArgs and which EventType it reports; the
        /// code 12 reply also reports it as EventType. The request methods set it before sending,
        /// and nothing clears it after a reply.
        /// </summary>
        protected BrandBDivDevice.BDivCallback m_BDivCallback;

        private BDivConstants m_Constants;
        private UInt16 m_FwAAE_main;
        private UInt16 m_FwAAE_sub;
        private UInt16 m_FwWAM_main;
        private UInt16 m_FwWAM_sub;
        /// <summary>
        /// Nominal volume in millilitres decoded from the type bits, or 0 if none is set.
        /// </summary>
        private UInt16 m_Nennvolumen;
        /// <summary>
        /// Auto power-off time in minutes, already shifted right by 2 from the raw value.
        /// </summary>
        private UInt16 m_APO;
        private Int16 m_GLPm;
        private Int16 m_GLPy;
        private Int16 m_GLPm0;
        private Int16 m_GLPy0;
        private UInt16 m_Lifespan;
        private string m_SerialNumber;
        private string m_PANumber;
        private string m_BCalDate;
        private Int16 m_HystUp;
        private Int16 m_HystDown;
        private Int16 m_HystRem;
        private bool m_AutoHyst;
        /// <summary>
        /// Address and length from the last GET_TRANSFER reply. The length decides how many bytes a
        /// GET_MEMORY reply copies into m_Memory.
        /// </summary>
        private UInt16 m_TransferAdr;
        private UInt16 m_TransferLen;
        /// <summary>
        /// Volumes in thousandths, as received; readers divide by 1000.
        /// </summary>
        private UInt32 m_ActualVolume;
        private UInt32 m_UndoVolume;
        private Int16 m_PistonPos;
        private Int16 m_UserCAL;
        private Int16 m_ServiceCAL;
        private Int16 m_FactoryCAL;
        /// <summary>
        /// Busy flag shared by the request side and the parser. It is set when a command is sent or
        /// when an EVT or ACK arrives, and cleared on RDY, RST, a parser error or Timeout.
        /// WaitReady polls it.
        /// </summary>
        private bool m_isBusy;
        /// <summary>
        /// Nonzero after a parser error or a timeout. WaitReady reports it once and clears it, and
        /// each send clears it first.
        /// </summary>
        private UInt16 m_Error;
        private UInt16 m_CmdCode;
        /// <summary>
        /// Set by an EVT byte and cleared on RDY or ACK. While it is set, incoming bytes go to
        /// DevEvent instead of DevIn.
        /// </summary>
        private bool fEVENT;
        /// <summary>
        /// Only OutportSetCommand increments this, while every RDY that ends a non-event exchange
        /// decrements it, including get replies.
        /// </summary>
        private int m_nRequests;
        /// <summary>
        /// Watchdog time in milliseconds for the RDY after an ACK, taken from the timeout of the
        /// last command sent.
        /// </summary>
        private UInt32 m_TimeOutRDY;




        /// <summary>
        /// Parser state for replies to this host's requests.
        /// </summary>
        protected GetCmd DevIn;
        /// <summary>
        /// Parser state for device-initiated event frames, kept separate so an event cannot
        /// overwrite a half-received reply.
        /// </summary>
        protected GetCmd DevEvent;

        /// <summary>
        /// Staging buffer for memory transfers: GET_MEMORY replies fill it from index 0, and
        /// SetMemory and SetFlash send from it, also from index 0. Its 1030 bytes cap any single
        /// transfer.
        /// </summary>
        private byte[] m_Memory = new byte[1030];

        /// <summary>
        /// Raised once per RDY, with the shared m_EvtArgs as its argument.
        /// </summary>
        public event EventHandler<BDivEventArgs> NewAction;
        protected virtual void OnNewAction(BDivEventArgs e)
        {
            if (NewAction != null)
                NewAction(this, e);
        }

        protected BDivEventArgs m_EvtArgs;
        #endregion

        #region Event-Argument
        #endregion

        #region Konstruktor / Destruktor

        /// <summary>
        /// Leaves IoPort null, so a port must be connected before any command is sent or any byte
        /// is parsed, because both paths dereference it.
        /// </summary>
        public BrandBDivDevice()
        {
            this.CreateBDiv();
        }

        /// <summary>
        /// CreateBDiv must run before Connect, because CreateBDiv sets IoPort to null.
        /// </summary>
        public BrandBDivDevice(string port)
        {
            this.CreateBDiv();
            Connect(port);
            if (this.IoPort != null)
            {
                // Links the port back to this device object.
                this.IoPort.Device = this;
            }
        }

        /// <summary>
        /// Allocates both parser buffers and the shared event arguments, and zeroes the calibration
        /// offsets and the error code.
        /// </summary>
        protected void CreateBDiv()
        {
            DevIn = new GetCmd(4096);
            DevEvent = new GetCmd(256);
            m_EvtArgs = new BDivEventArgs();
            m_UserCAL = m_ServiceCAL = m_FactoryCAL = 0;
            m_Error = 0;
            base.IoPort = null;
        }

        #endregion

        #region Device - Parser

        #region Parser - Webbaustellen
        /// <summary>
        /// Also stops the watchdog, so any reset ends the wait for RDY.
        /// </summary>
        protected void ParserReset(GetCmd In)
        {
            base.IoPort.StopWatchdog();
            In.Clear();
        }
        /// <summary>
        /// Decodes n bytes stored as 2n hex characters, starting at byte offset off, with the most
        /// significant digit first. For "01F4" with n = 2 and off = 0 the result is 0x01F4 = 500.
        /// Only uppercase 0-9 and A-F are recognized; any other character gives -1 from IndexOf,
        /// which wraps when cast to uint. A value of n above 4 shifts the leading digits out of the
        /// 32-bit result.
        /// </summary>
        public uint ReadGetArgument(byte[] reply, int n, int off)
        {
            uint val = 0;
            // Turns byte counts and offsets into character counts and offsets, at two hex digits
            // per byte.
            n <<= 1;
            off <<= 1;
            for (int i = off; i < off + n; ++i)
            {
                val <<= 4;
                val += (uint)("0123456789ABCDEF").IndexOf(Convert.ToChar(reply[i]));
            }
            return val;
        }
        /// <summary>
        /// Reads up to n one-byte characters from byte offset off and stops at the first 0xFF byte,
        /// which is left out; zero bytes are kept.
        /// </summary>
        public string ReadStringArgument(byte[] reply, int n, int off)
        {
            byte w;
            StringBuilder s = new StringBuilder(n);

            for (int i = 0; i < n; ++i)
            {
                w = (byte)ReadGetArgument(reply, 1, i + off);
                if (w == 0xff) break;
                s.Append(Convert.ToChar(w));
            }
            return s.ToString();
        }

        /// <summary>
        /// Interprets a complete, checksum-valid frame and fills m_EvtArgs. Nothing is raised here,
        /// because the event only fires when the closing RDY arrives in Parse1Byte.
        /// </summary>
        protected void ParserReady(GetCmd In)
        {
            int i;

            uint w;
            UInt16 td;

            // Only complete frames with a matching checksum reach this switch. What NewAction
            // later reports depends on the EventType set here, or on the one the request method
            // set before sending.
            switch (In.Reply)
            {
                case ReplyType.REPLY_SET:
                    this.m_EvtArgs.EventType = BDivCallback.CB_SettingDone;
                    Console.WriteLine("Set FFFF: {0}", (UInt16)ReadGetArgument(new byte[] { (byte)'F', (byte)'F', (byte)'F', (byte)'F' }, 2, 0));
                    break;

                case ReplyType.REPLY_GET:
                    #region
                    switch (In.Code)
                    {
                        #region GET_FIRMWARE = 1
                        // Four single bytes: AAE major and minor, then WAM major and minor.
                        case (short)BDivCodes.GET_FIRMWARE:
                            m_FwAAE_main = (UInt16)ReadGetArgument(In.Arguments, 1, 0);
                            m_FwAAE_sub = (UInt16)ReadGetArgument(In.Arguments, 1, 1);
                            m_FwWAM_main = (UInt16)ReadGetArgument(In.Arguments, 1, 2);
                            m_FwWAM_sub = (UInt16)ReadGetArgument(In.Arguments, 1, 3);
                            Console.WriteLine("Firmware AAE:{0}.{1:N2}; WAM:{2}.{3:N2}", m_FwAAE_main, m_FwAAE_sub, m_FwWAM_main, m_FwWAM_sub);

                            this.m_EvtArgs.EventType = BDivCallback.CB_Firmware;
                            break;
                        #endregion
                        #region GET_SYSTEM = 13
                        // Byte layout of a code 13 reply: 0-1 hysteresis key, 2-3 system word with
                        // the type bits, 4-5 service, 6-7 factory and 8-9 user calibration, 10-11
                        // power-off time, 12 GLP year, 13 GLP month, 14-15 lifespan. GetUCAL,
                        // GetTypeAndDP and GetLongTermValues all send this code.
                        case 13:

                            Key2Hyst((UInt16)ReadGetArgument(In.Arguments, 2, 0));
                            // The decimals bit of this word is only printed; only the nominal
                            // volume is stored.
                            td = (UInt16)ReadGetArgument(In.Arguments, 2, 2);
                            m_Nennvolumen = (UInt16)BrandBDivDevice.Nennvolumen(td, false);
                            Console.WriteLine("Typ:{0} ml; Dezimalstellen:{1};", TypBezeichner(td), Nachkommastellen(td));

                            // The cast to Int16 turns offsets above 0x7FFF negative, so "FFF4"
                            // becomes -12.
                            m_FactoryCAL = (Int16)ReadGetArgument(In.Arguments, 2, 6);
                            m_ServiceCAL = (Int16)ReadGetArgument(In.Arguments, 2, 4);
                            m_UserCAL = (Int16)ReadGetArgument(In.Arguments, 2, 8);
                            Console.WriteLine("Kalibrierung\nBrand:{0}; Service:{1}; User:{2}", m_FactoryCAL, m_ServiceCAL, m_UserCAL);

                            m_APO = (UInt16)ReadGetArgument(In.Arguments, 2, 10);
                            m_GLPm = (Int16)ReadGetArgument(In.Arguments, 1, 13);
                            // One byte plus 2000, so 0x19 (25) gives 2025.
                            m_GLPy = (Int16)((byte)(ReadGetArgument(In.Arguments, 1, 12)) + 2000);
                            // Reverses the left shift by 2 that SetAPO applies, so a raw 40 gives
                            // 10.
                            m_APO >>= 2;
                            Console.WriteLine("APO: {0} min\nGLP: {1}.{2}", m_APO, m_GLPm, m_GLPy);

                            // Lifespan comes from bytes 14-15 and is stored unscaled.
                            m_Lifespan = (UInt16)ReadGetArgument(In.Arguments, 2, 14);
                            Console.WriteLine("Lebensdauer: {0} Meter", m_Lifespan);

                            // BrandBDivCallback Option behandeln
                            switch (m_BDivCallback)
                            {
                                // Only the value for the pending callback is copied into
                                // m_EvtArgs. A user calibration of 150 on an NV25 device gives 25
                                // + 150 / 1000 = 25.15.
                                case BDivCallback.CB_DeviceType: this.m_EvtArgs.dValue = this.m_Nennvolumen; break;
                                case BDivCallback.CB_UserCAL: this.m_EvtArgs.dValue = m_UserCAL / 1000.0 + m_Nennvolumen; break;
                                case BDivCallback.CB_FactoryCAL: this.m_EvtArgs.dValue = m_FactoryCAL / 1000.0 + m_Nennvolumen; break;
                                case BDivCallback.CB_ServiceCAL: this.m_EvtArgs.dValue = m_ServiceCAL / 1000.0 + m_Nennvolumen; break;
                                case BDivCallback.CB_AutoPowerOffTime: this.m_EvtArgs.dValue = m_APO; break;
                                // Formatted as month-year with no leading zero, for example
                                // "6-2025".
                                case BDivCallback.CB_GoodLaboratoryPraxis: this.m_EvtArgs.sValue = m_GLPm.ToString() + "-" + m_GLPy.ToString(); break;
                                case BDivCallback.CB_Lifespan: this.m_EvtArgs.dValue = m_Lifespan; break;
                                default:
                                    break;
                            }
                            // When no request method has set m_BDivCallback, as with
                            // GetLongTermValues, the previous value is reported again.
                            this.m_EvtArgs.EventType = this.m_BDivCallback;
                            break;
                        #endregion
                        #region GET_PISTON = 10
                        // Signed 16-bit piston position; no value is put into m_EvtArgs.
                        case (short)BDivCodes.GET_PISTON:
                            m_PistonPos = (Int16)ReadGetArgument(In.Arguments, 2, 0);
                            Console.WriteLine("Kolbenposition: {0}", m_PistonPos);
                            this.m_EvtArgs.EventType = BDivCallback.CB_FactoryCAL;
                            break;
                        #endregion
                        #region GET_UNDO_VOLUME = 9
                        // EventType is not set here; GetUndoVolume sets it before sending. The
                        // value is in thousandths.
                        case (short)BDivCodes.GET_UNDO_VOLUME:
                            m_UndoVolume = ReadGetArgument(In.Arguments, 4, 0);
                            Console.WriteLine("Undo Volumen: {0}", m_UndoVolume);
                            break;
                        #endregion

                        #region GET_AND_ZERO = 7 / GET_TIT_VOLUME = 8
                        // Both codes carry a 4-byte volume in thousandths, so 12345 becomes 12.345
                        // in dValue.
                        case (byte)BDivCodes.GET_AND_ZERO:
                        case (byte)BDivCodes.GET_TIT_VOLUME:
                            this.m_EvtArgs.EventType = BDivCallback.CB_TitrationVolume;
                            m_ActualVolume = ReadGetArgument(In.Arguments, 4, 0);
                            this.m_EvtArgs.dValue = m_ActualVolume / 1000.0;
                            Console.WriteLine("Titriervolumen: {0}", m_ActualVolume);
                            break;
                        #endregion
                        #region GET_TRANSFER = 15
                        // This must come before GET_MEMORY, which copies m_TransferLen bytes;
                        // GetMemory sends the two in that order.
                        case (byte)BDivCodes.GET_TRANSFER:
                            m_TransferAdr = (UInt16)ReadGetArgument(In.Arguments, 2, 0);
                            m_TransferLen = (UInt16)ReadGetArgument(In.Arguments, 2, 2);
                            Console.WriteLine("Adr: 0x{0:X4}, Len:{1} = 0x{1:X4}", m_TransferAdr, m_TransferLen);
                            break;
                        #endregion
                        #region GET_MEMORY = 11
                        case (byte)BDivCodes.GET_MEMORY:

                            // Copies one decoded byte per pair of hex characters, from index 0; an
                            // m_TransferLen above 1030 would run past the end of m_Memory.
                            for (i = 0; i < m_TransferLen; ++i)
                            {
                                m_Memory[i] = (byte)ReadGetArgument(In.Arguments, 1, i);
                                Console.Write("{0},", m_Memory[i]);
                            }
                            Console.WriteLine(" - GetMemory {0}", m_TransferLen);
                            break;
                        #endregion

                        #region GET_ROM_DATA / GET_ROM_DATA = 12 // {lw,lw0,sn,glp,glpjahr,gp,bp,ap,caldat}

                        // Byte layout of the ROM data: 2 and 3 hold the GLP month and year
                        // offsets, 4-13 the serial number, 14-23 the PA number and 24-35 the
                        // calibration date. The offsets 4, 14 and 24 equal the distances from
                        // 0x8000 of the addresses 0x8004, 0x800E and 0x8018 used by the WriteBrand
                        // methods.
                        case (byte)BDivCodes.GET_ROM_DATA:

                            StringBuilder sb = new StringBuilder(40);
                            i = 4;// Index ab Code: Lifespan = 4Byte

                            sb.Remove(0, sb.Length);
                            #region SerialNumber / PADecices

                            sb.Remove(0, sb.Length);
                            // Each text field stops early at a 0xFF byte, so an erased area yields
                            // a shorter string.
                            for (i = 0; i < 10; ++i)
                            {
                                w = ReadGetArgument(In.Arguments, 1, i + 4);
                                if (w == 0xff) break;
                                sb.Append(Convert.ToChar(w));
                            }
                            // Trailing NUL and 0xFF characters are removed, so the terminator
                            // appended when writing does not show.
                            m_SerialNumber = sb.ToString().TrimEnd(new char[] { '\0', '\xFF' });
                            sb.Remove(0, sb.Length);

                            for (i = 0; i < 10; ++i)
                            {
                                w = ReadGetArgument(In.Arguments, 1, i + 14);
                                if (w == 0xff) break;
                                sb.Append(Convert.ToChar(w));
                            }
                            m_PANumber = sb.ToString().TrimEnd(new char[] { '\0', '\xFF' });
                            sb.Remove(0, sb.Length);

                            #endregion

                            #region BrandCalDate
                            sb.Remove(0, sb.Length);
                            for (i = 0; i < 12; ++i)
                            {
                                w = ReadGetArgument(In.Arguments, 1, i + 24);
                                if (w == 0xff) break;
                                sb.Append(Convert.ToChar(w));
                            }
                            // Unlike the two numbers above, the date is not trimmed, so a stored
                            // NUL terminator stays in the string.
                            m_BCalDate = sb.ToString();

                            #endregion
                            m_GLPm0 = (Int16)ReadGetArgument(In.Arguments, 1, 2);
                            m_GLPy0 = (Int16)ReadGetArgument(In.Arguments, 1, 3);

                            #region BrandBDivCallback Option behandeln
                            // Reported under the pending callback, with the serial number as the
                            // text value.
                            this.m_EvtArgs.EventType = this.m_BDivCallback;
                            this.m_EvtArgs.sValue = m_SerialNumber;
                            #endregion
                            Console.WriteLine("Seriennummer = {0}", m_SerialNumber);
                            break;
                        #endregion
                        #region GET_DBL_CLICK = 17 // {knr, th, tv, tt, fo, fw}
                        // Builds a semicolon list: text from bytes 0-8, byte 10, a 4-byte value
                        // divided by 1000, a signed 16-bit value divided by 1000, and either "Off"
                        // or month-year from bytes 17-18. Byte 9 is skipped. A result looks like
                        // "ABC;3;12.345;-0.012;06-2025".
                        case (short)BDivCodes.GET_DBL_CLICK:
                            Console.WriteLine("GetDblClick");
                            this.m_EvtArgs.EventType = BDivCallback.CB_GetDblClick;
                            this.m_EvtArgs.sValue = ReadStringArgument(In.Arguments, 9, 0);
                            this.m_EvtArgs.sValue += ";" + Convert.ToString(ReadGetArgument(In.Arguments, 1, 10));
                            // The same value is also kept in dValue.
                            this.m_EvtArgs.dValue = ReadGetArgument(In.Arguments, 4, 11) / 1000.0;
                            this.m_EvtArgs.sValue += ";" + this.m_EvtArgs.dValue.ToString("F3");
                            // Casting to short first turns "FFF4" into -12, which prints as
                            // "-0.012".
                            this.m_EvtArgs.sValue += ";" + (((short)ReadGetArgument(In.Arguments, 2, 15)) / 1000.0).ToString("F3");

                            // Bytes 17 and 18, read together as a zero word, mean there is no
                            // date.
                            if (ReadGetArgument(In.Arguments, 2, 17) == 0)
                            {
                                this.m_EvtArgs.sValue += ";Off";
                            }
                            else
                            {
                                // Byte 18 is the month, padded to two digits, and byte 17 is the
                                // year offset from 2000.
                                this.m_EvtArgs.sValue += ";" + ReadGetArgument(In.Arguments, 1, 18).ToString("D2") +
                                                   "-" + (ReadGetArgument(In.Arguments, 1, 17) + 2000).ToString("D2");
                            }
                            // F3 formatting follows the current culture, which may write a decimal
                            // comma. This line turns every comma into a dot, including any comma
                            // in the text part.
                            this.m_EvtArgs.sValue = this.m_EvtArgs.sValue.Replace(',', '.');
                            Console.WriteLine(this.m_EvtArgs.sValue);
                            break;
                        #endregion
                        default:
                            Console.WriteLine("Code: {0}", In.Code);
                            break;
                    }
                    #endregion
                    break;
                case ReplyType.REPLY_EVENT:
                    #region
                    switch (In.Code)
                    {
                        // The busy event only sets the type; the RDY that follows raises it.
                        case (byte)BDivEvents.EVT_DEVICE_BUSY: //0x32) 
                            #region BDivEvents.EVT_DEVICE_BUSY - 50
                            this.m_EvtArgs.EventType = BDivCallback.CB_DeviceBusy;
                            break;
                        #endregion

                        case (byte)BDivEvents.EVT_MENU_CHANGED: //0x34) 
                            #region BDivEvents.EVT_MENU_CHANGED - 52
                            this.m_EvtArgs.EventType = BDivCallback.CB_MenuChanged;
                            // Byte 0 holds the menu id and bytes 1-2 a 16-bit value.
                            this.m_EvtArgs.MenuId = (UInt16)ReadGetArgument(In.Arguments, 1, 0);
                            this.m_EvtArgs.iValue = (UInt16)ReadGetArgument(In.Arguments, 2, 1);
                            Console.WriteLine("MenuChanged: ID = {0:X2}; Wert = {1}", m_EvtArgs.MenuId, m_EvtArgs.iValue);
                            switch (this.m_EvtArgs.MenuId)
                            {
                                case (int)BDivMenu.UserCAL:
                                case (int)BDivMenu.ServiceCAL:
                                case (int)BDivMenu.TypeAndDp:
                                case (int)BDivMenu.GoodLaboratoryPraxis:
                                case (int)BDivMenu.AutoPowerOff:
                                case (int)BDivMenu.Lifetime:
                                    break;
                                default:
                                    break;
                            }
                            break;
                        #endregion

                        case (byte)BDivEvents.EVT_ZERO_DBL_CLICK: //0x33) // EVT
                        {
                            #region BDivEvents.EVT_ZERO_DBL_CLICK
                            // Same argument layout and string format as the GET_DBL_CLICK reply.
                            this.m_EvtArgs.EventType = BDivCallback.CB_ZeroDblClick;

                            // 51 = GetDblClick0(500ms) {knr, th, tv, tt, fo, fw, nlp,caldat,bp,ap,gp}
                            this.m_EvtArgs.sValue = ReadStringArgument(In.Arguments, 9, 0);
                            this.m_EvtArgs.sValue += ";" + Convert.ToString(ReadGetArgument(In.Arguments, 1, 10));
                            this.m_EvtArgs.dValue = ReadGetArgument(In.Arguments, 4, 11) / 1000.0;
                            this.m_EvtArgs.sValue += ";" + this.m_EvtArgs.dValue.ToString("F3");

                            this.m_EvtArgs.sValue += ";" + (((short)ReadGetArgument(In.Arguments, 2, 15)) / 1000.0).ToString("F3");

                            if (ReadGetArgument(In.Arguments, 2, 17) == 0)
                            {
                                this.m_EvtArgs.sValue += ";Off";
                            }
                            else
                            {
                                this.m_EvtArgs.sValue += ";" + ReadGetArgument(In.Arguments, 1, 18).ToString("D2")
                                                 + "-" + (ReadGetArgument(In.Arguments, 1, 17) + 2000).ToString("D2");
                            }
                            this.m_EvtArgs.sValue = this.m_EvtArgs.sValue.Replace(',', '.');
                            Console.WriteLine(this.m_EvtArgs.sValue);
                            break;
                        #endregion

                        }
                        // An unknown event code drops both frames in progress through ParserError.
                        default:
                            #region Default
                            Console.WriteLine("Fehler: ungültiger Ereigniscode");
                            this.ParserError(DeviceError.ERR_CODE);
                            break;
                        #endregion
                    }
                    #endregion
                    break;
                default:
                    break;

            }
            return;
        }
        /// <summary>
        /// Drops both partial frames and records ERR_INT_RS232 for the next WaitReady. The busy flag
        /// is raised around the reset and cleared at the end, so waiters are released with the
        /// error set.
        /// </summary>
        internal void ParserError(BrandDevice.DeviceError e)
        {
            Console.WriteLine("Übertragungsfehler");
            this.m_isBusy = true;
            this.ParserReset(DevIn);
            this.ParserReset(DevEvent);
            this.m_Error = (UInt16)DeviceError.ERR_INT_RS232;
            this.m_isBusy = false;
        }

        /// <summary>
        /// Called when no RDY arrives within the watchdog time. Records ERR_TIMEOUT, which makes
        /// the next WaitReady return false.
        /// </summary>
        public override void Timeout()
        {
            Console.WriteLine("Timeout");
            this.m_isBusy = true;
            this.ParserReset(DevIn);
            this.ParserReset(DevEvent);
            // When WaitReady returns false for this error, it stops the watchdog again and clears
            // the error.
            this.m_Error = (UInt16)DeviceError.ERR_TIMEOUT;
            this.m_isBusy = false;
        }
        #endregion

        #region Parser - Empfänger

        /***********
         * 99 = RST
         * 92 = evt1....9
         **********************/
        public void Parse1Byte(byte b)
        {
            // An RST byte resets both parsers and clears busy. The receive side uses RST as a
            // resync marker, and the send side puts the same byte at the start of every frame.
            if (b == (byte)BrandPort.PtkByte.RST)
            {
                #region Geräte-Antwort
                this.m_isBusy = true;

                this.ParserReset(this.DevIn);
                this.ParserReset(this.DevEvent);
                this.m_isBusy = false;
                return;
            }
            #endregion


            // With no return here, the EVT byte itself falls through to the switch on b below.
            // There it matches no case and is ignored.
            if (b == (byte)BrandPort.PtkByte.EVT) // evt1....9
            {
                #region vorweg, falls Ereigniss vom Gerät
                // The event frame that follows starts with a fresh DevEvent, and busy stays set
                // until its RDY.
                this.fEVENT = true;
                this.ParserReset(this.DevEvent);
                this.m_isBusy = true;
                this.m_CmdCode = 0;
            }
            #endregion


            GetCmd In;
            // fEVENT stays set until the closing RDY, so an event frame cannot corrupt a pending
            // reply in DevIn.
            if (fEVENT) In = DevEvent; else In = DevIn;

            // Before STX only control bytes matter; after it, every byte belongs to the frame up
            // to ETX and the checksum.
            if (In.fSTX)
            {
                #region STX empfangen
                // The byte after ETX is always taken as the checksum, whatever its value.
                if (In.fETX)
                {
                    #region ETX empfangen
                    // letztes Byte ist ETX
                    In.fSTX = false;
                    In.fETX = false;
                    // The checksum starts at ETX (see Clear) and is XORed with every byte between
                    // STX and ETX, including code digits and '='. This matches the BCC built in
                    // OutportSetCommand.
                    if (In.bBCC == b) // letztes Byte ist auch prüfsumme richtig
                    {
                        Console.WriteLine("bBCC angekommen");
                        ParserReady(In);
                    }
                    else
                    {
                        ParserError(DeviceError.ERR_BCC);
                    }
                    return;
                    #endregion
                }
                else
                {
                    #region Argumentbytes empfangen
                    // ETX always ends the frame, so argument data can never contain a raw ETX.
                    // Arguments are sent as hex text, so that byte never occurs in them.
                    if (b == (byte)BrandPort.PtkByte.ETX)
                    {
                        In.fETX = true;
                        return;
                    }
                    // This check runs for every content byte, but only argument bytes raise Count.
                    // A full buffer drops the frame.
                    if (In.Count == In.Arguments.Length)
                    {
                        ParserError(DeviceError.ERR_BUFLEN);
                        return;
                    }
                    if (!In.fArgs)
                    {
                        if (b == '=')
                        {
                            In.fArgs = true;
                        }
                        else
                        {
                            // Digits before '=' build the code in decimal, so '0', '1', '3' give
                            // 13. A non-digit byte here is not rejected and adds b - '0' anyway.
                            In.Code = (Int16)(In.Code * 10);
                            In.Code += (Int16)(b - '0');
                        }
                    }
                    else
                    {
                        // Argument bytes are stored undecoded; ParserReady converts them later by
                        // offset.
                        In.Arguments[In.Count++] = b;
                    }// if (!fArgs)
                    #endregion
                    //Prüfsumme fortschreiten lassen
                    In.bBCC ^= b;
                    return; // !fSTX
                }
                #endregion
            }
            else
            {
                #region SPECIAL - Check
                // Outside a frame only STX, RDY, ACK and NAK have any effect; every other byte is
                // ignored, including the EVT byte itself.
                switch (b)
                {
                    case (byte)BrandPort.PtkByte.STX:
                        #region EVT_STX
                        {
                            // erstes Byte ist STX
                            In.fSTX = true;
                            if (In.fACK) // bracht es nur bei Set
                                In.Reply = ReplyType.REPLY_GET;
                            else
                                In.Reply = ReplyType.REPLY_EVENT;
                            break;
                        }
                        #endregion
                    // RDY ends a transaction. The accumulated m_EvtArgs is raised once through
                    // NewAction, then reset to CB_NONE so the next exchange starts clean.
                    case (byte)BrandPort.PtkByte.RDY:
                        #region EVT_RDY
                        {
                            Console.WriteLine(" RDY angekommen");
                            // Clears this frame's state and stops the watchdog.
                            ParserReset(In);
                            this.m_isBusy = false;
                            // Completions of events and of replies both raise NewAction; only
                            // replies lower m_nRequests.
                            if (fEVENT)
                            {
                                this.fEVENT = false;
                                this.OnNewAction(m_EvtArgs);
                                Console.WriteLine("EVENT :-) {0}", m_EvtArgs.MenuId);
                            }
                            else
                            {
                                this.OnNewAction(this.m_EvtArgs);
                                this.m_nRequests--;
                            }
                            In.Reply = ReplyType.REPLY_NONE;
                            m_EvtArgs.EventType = BDivCallback.CB_NONE;
                            break;
                        }
                        #endregion
                    // ACK answers the last command this host sent, so it always applies to DevIn.
                    case (byte)BrandPort.PtkByte.ACK:
                        #region EVT_ACK
                        {
                            this.ParserReset(DevIn);
                            Console.WriteLine(" ACK angekommen");
                            // After the ACK the device still owes the terminating RDY, so the
                            // watchdog waits m_TimeOutRDY. This value is the timeout given with
                            // the command, and Timeout() fires if the RDY never arrives.
                            this.IoPort.StartWatchdog(this.m_TimeOutRDY);
                            m_isBusy = true;
                            // Makes the next STX on DevIn start a get reply.
                            DevIn.fACK = true;
                            DevIn.Reply = ReplyType.REPLY_SET;
                            // Bytes after an ACK go to DevIn, even if an event prefix was pending.
                            fEVENT = false;
                            break;
                        }// ACK
                        #endregion
                    // The device rejected the command: both frames are dropped and the error is
                    // stored for WaitReady.
                    case (byte)BrandPort.PtkByte.NAK:
                        #region EVT_NAK
                        {
                            Console.WriteLine(" NAK angekommen");
                            this.ParserReset(DevIn);
                            this.ParserError(DeviceError.ERR_NAK);
                            break;
                        }
                        #endregion
                    default:
                        break;
                }// Switch b
                #endregion
            }// SPECIAL, if (In.fSTX)
        }
        /// <summary>
        /// Drains the port's receive FIFO into Parse1Byte, one byte at a time.
        /// </summary>
        public override void ParseNewData()
        {
            while (IoPort.m_DevIn.FiFoCount > 0)
            {
                try
                {
                    byte b = IoPort.m_DevIn.FiFoRead();
                    Console.Write("\r\n {0}", b);
                    Parse1Byte(b);
                }
                catch
                {
                    // Any exception from reading or parsing is discarded and ends this pass of the
                    // loop.
                    break;
                }
            }
        }

        #endregion
        #endregion

        #region Outport
        /// <summary>
        /// Uses a default timeout of 400 ms.
        /// </summary>
        int OutportSetCommand(ushort Code, string Args)
        {
            return OutportSetCommand(Code, 400, Args);
        }
        /// <summary>
        /// Builds the frame RST, EOT, STX, three decimal code digits, Args, ETX, BCC. Code must be
        /// 0-999. The BCC starts at ETX and XORs everything from the first code digit through the
        /// last Args character, matching the check in Parse1Byte.
        /// </summary>
        int OutportSetCommand(ushort Code, uint toms, string Args)
        {
            // Waits for the previous exchange to end. Its result is not checked, and WaitReady
            // clears any pending error, so the command is sent anyway.
            WaitReady();
            m_nRequests++;
            m_isBusy = true;
            m_Error = 0;
            int i = 0;
            ushort w = Code;
            // Framing adds eight bytes to Args: RST, EOT, STX, three digits, ETX and BCC.
            byte[] b0 = new byte[Args.Length + 10];

            // Kept for the watchdog that an ACK starts while waiting for RDY.
            m_TimeOutRDY = toms;
            this.m_CmdCode = Code;
            b0[i++] = (byte)BrandPort.PtkByte.RST;
            b0[i++] = (byte)BrandPort.PtkByte.EOT;
            b0[i++] = (byte)BrandPort.PtkByte.STX;
            // Writes the code as three ASCII digits, so 117 gives '1', '1', '7'.
            b0[i++] = (byte)(w / 100 + '0');
            w %= 100;
            b0[i++] = (byte)(w / 10 + '0');
            w %= 10;
            b0[i++] = (byte)(w + '0');
            for (int j = 0; j < Args.Length; j++)
            {
                b0[i++] = (byte)Args[j];
            }
            byte BCC = (byte)BrandPort.PtkByte.ETX;
            // Starts at index 3, after RST, EOT and STX. For code 117 with "=1", BCC = ETX ^ '1' ^
            // '1' ^ '7' ^ '=' ^ '1'.
            for (int it1 = 3; it1 < i; ++it1)
            {
                BCC ^= b0[it1];
            }
            b0[i++] = (byte)BrandPort.PtkByte.ETX;
            b0[i++] = BCC;
            // Sends the first i bytes, and i equals the full frame length.
            IoPort.SendToDevice(b0, i, toms);
            return 0;
        }
        /// <summary>
        /// Uses a default timeout of 400 ms.
        /// </summary>
        int OutportGetCommand(ushort Code)
        {
            return OutportGetCommand(Code, 400);
        }
        /// <summary>
        /// Builds a get request: RST, EOT, three decimal code digits, ENQ, with no checksum. Unlike
        /// the set path it does not wait for ready first, so callers wait themselves.
        /// </summary>
        int OutportGetCommand(ushort Code, uint toms)
        {
            // Unlike the set path, this does not increment m_nRequests.
            m_isBusy = true;
            m_Error = 0;
            Console.WriteLine("OutportGetCommand - true!");
            int i = 0;
            ushort w = Code;
            byte[] b0 = new byte[20];

            m_TimeOutRDY = toms;
            this.m_CmdCode = Code;

            b0[i++] = (byte)BrandPort.PtkByte.RST;
            b0[i++] = (byte)BrandPort.PtkByte.EOT;
            // There is no STX before the digits and no argument, so the whole request is RST, EOT,
            // three digits and ENQ.
            b0[i++] = (byte)(w / 100 + '0');
            w %= 100;
            b0[i++] = (byte)(w / 10 + '0');
            w %= 10;
            b0[i++] = (byte)(w + '0');
            b0[i++] = (byte)BrandPort.PtkByte.ENQ;
            IoPort.SendToDevice(b0, i, toms);
            return 0;
        }

        #region public Funktion BDiv - READY
        /// <summary>
        /// Wartet auf die Aufhebung des Buszustandes: ready = true
        /// </summary>
        /// <returns>true = BDiv sendet wieder  /// false = Timeout</returns>
        public bool WaitReady()
        {
            // The loop has no time limit of its own. It returns only after something clears
            // m_isBusy: a RDY, an RST byte, a parser error or Timeout.
            while (m_isBusy == true)
            {
                System.Threading.Thread.Sleep(10);
            }
            if (m_Error == 0)
            {
                return true;
            }
            else
            {
                // Each error is reported once: clearing it makes the next call return true.
                this.IoPort.StopWatchdog();
                this.m_Error = 0;
                return false;
            }
        }
        #endregion

        #region public Funktion - Brand-ROM
        /// <summary>
        /// Funktion löscht der Brand_ROM Bereich (0x8000 bis BFFF)
        /// </summary>
        public bool ClearBrandData()
        {
            // Does not wait for the flush to finish: it sends SET_FLUSH with a 1000 ms timeout,
            // then sleeps a fixed second and returns true.
            if (!WaitReady()) return false;
            // Sent as the decimal address "=32768".
            SetFlush(0x8000);
            System.Threading.Thread.Sleep(1000);
            return true;
        }
        /// <summary>
        /// Kalibrierdaten für W im Brand_ROM abspeichern.
        /// </summary>
        public bool WriteBrandCAL(int BrandCAL)
        {
            if (!WaitReady()) return false;
            // Stored little-endian, so 300 gives 0x2C and then 0x01; negative values keep their
            // low 16 bits.
            m_Memory[0] = (byte)(BrandCAL & 0xFF);
            m_Memory[1] = (byte)((BrandCAL >> 8) & 0xFF);
            SetFlash(0x8000, 2);
            return true;
        }
        /// <summary>
        /// Stores GLPoff as two bytes, low then high, at 0x8002 and 0x8003.
        /// </summary>
        public bool WriteBrandGLPoff(int GLPoff)
        {
            if (!WaitReady()) return false;
            m_Memory[0] = (byte)(GLPoff & 0xFF);
            m_Memory[1] = (byte)((GLPoff >> 8) & 0xFF);
            SetFlash(0x8002, 2);
            return true;
        }
        public bool WriteBrandSerialNumber(string SerialNum)
        {
            if (!WaitReady()) return false;
            // The appended NUL is written too, so n counts it and "AB12" writes five bytes from
            // 0x8004. The next field starts ten bytes later at 0x800E, so longer serial numbers
            // reach into it.
            SerialNum = SerialNum + '\0';
            int n; //number of chars in the string
            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
            // ASCIIEncoding turns any non-ASCII character into '?', one byte each.
            n = asciiEncoding.GetByteCount(SerialNum);
            byte[] buf = asciiEncoding.GetBytes(SerialNum);

            for (int i = 0; i < n; i++)
            {
                m_Memory[i] = buf[i];
            }
            SetFlash(0x8004, (UInt16)n);
            return true;
        }
        public bool WriteBrandPANumber(string PANum)
        {
            if (!WaitReady()) return false;
            PANum += '\0';
            int n; //number of chars in the string
            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
            n = asciiEncoding.GetByteCount(PANum);
            byte[] buf = asciiEncoding.GetBytes(PANum);

            for (int i = 0; i < n; i++)
            {
                m_Memory[i] = buf[i];
            }
            // A second zero follows the NUL already appended, so "AB" writes 'A', 'B', 0, 0 as
            // four bytes.
            m_Memory[n++] = 0;
            // 0x800E lies ten bytes after the serial number area, and the date area starts ten
            // bytes later at 0x8018.
            SetFlash(0x800E, (UInt16)n);
            return true;
        }
        public bool WriteBrandCalDate(string Date)
        {
            if (!WaitReady()) return false;
            Date += '\0';
            int n; //number of chars in the string
            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding();
            n = asciiEncoding.GetByteCount(Date);
            byte[] buf = asciiEncoding.GetBytes(Date);

            for (int i = 0; i < n; i++)
            {
                m_Memory[i] = buf[i];
            }
            // Same double-zero ending as WriteBrandPANumber.
            m_Memory[n++] = 0;
            SetFlash(0x8018, (UInt16)n);
            return true;
        }

        #endregion

        #region public Funktion SET
        public bool SetKeyMask(BDivKeys Mask)
        {
            // Set beforehand so the RDY ending this command is reported as CB_SettingDone.
            this.m_EvtArgs.EventType = BDivCallback.CB_SettingDone;
            // Bits outside KEY_ALL are dropped; KEY_TOP | KEY_LEFT is sent as "=24".
            Mask &= BDivKeys.KEY_ALL;
            string sA = "=";
            sA += ((int)Mask).ToString();
            this.OutportSetCommand((ushort)BDivCodes.SET_KEY_MASK, sA);
            return true;
        }
        /// <summary>
        /// Sends the address in decimal, with a 1000 ms timeout.
        /// </summary>
        public bool SetFlush(Int32 adr)
        {
            string sA = "=";
            sA += adr.ToString();
            this.OutportSetCommand((ushort)BDivCodes.SET_FLUSH, 1000, sA);
            return true;
        }
        /// <summary>
        /// Uses a 3000 ms timeout for the RDY.
        /// </summary>
        public bool SetDblClick()
        {
            this.OutportSetCommand((ushort)BDivCodes.SET_DBL_CLICK, 3000, "");
            return true;
        }
        public bool SetKeys()
        {
            this.OutportSetCommand((ushort)BDivCodes.SET_KEYS, "");
            return true;
        }
        /// <summary>
        /// Uses a shorter 200 ms timeout.
        /// </summary>
        public bool SetPassThru()
        {
            this.OutportSetCommand((ushort)BDivCodes.SET_PASS_THRU, 200, "");
            return true;
        }
        public bool SetAdjustWAM()
        {
            // At 60000 ms, this is the longest timeout among the set commands.
            this.OutportSetCommand((ushort)BDivCodes.SET_ADJUST_WAM, 60000, "");
            return true;
        }

        public bool SetDeviceType(string Type)
        {
            Int32 i;
            // Searches the names in order, so "NV50" stops at index 2 and sends NV_wSYSTEM[2] = 2.
            // A name not in NV_Types leaves i at 4, past the end of NV_wSYSTEM, and the indexing
            // below throws IndexOutOfRangeException.
            for (i = 0; i < BrandBDivDevice.NV_Types.Length; ++i)
            if (Type.Equals(BrandBDivDevice.NV_Types[i])) break;

            string sA = "=";
            sA += BrandBDivDevice.NV_wSYSTEM[i].ToString();
            this.OutportSetCommand((ushort)BDivCodes.SET_DEV_TYPE, 2000, sA);
            return true;
        }
        public bool SetGLP(Int32 glpdate)
        {
            // The device receives one less than the value given, so 12 is sent as "=11".
            glpdate--;
            string sA = "=";
            sA += glpdate.ToString();

            this.OutportSetCommand((ushort)BDivCodes.SET_GLP, sA);
            return true;
        }

        public bool SetUCAL(Int32 ucal)
        {
            // Offsets are clamped to -999..999 and then biased by 25000, so the sent number is
            // never negative: -12 is sent as "=24988" and 999 as "=25999".
            if (ucal < -999) ucal = -999;
            if (ucal > 999) ucal = 999;

            ucal += 25000;

            string sA = "=";
            sA += ucal.ToString();
            this.OutportSetCommand((ushort)BDivCodes.SET_UCAL, sA);
            return true;
        }

        public bool SetFCAL(Int32 fcal)
        {
            if (fcal < -999) fcal = -999;
            if (fcal > 999) fcal = 999;

            // Same clamping and bias as SetUCAL, with a 300 ms timeout.
            fcal += 25000;

            string sA = "=";
            sA += fcal.ToString();
            this.OutportSetCommand((ushort)BDivCodes.SET_FCAL, 300, sA);
            return true;
        }

        public bool SetDecimals(Int32 decimals)
        {
            if (decimals < 2) decimals = 2;
            if (decimals > 3) decimals = 3;
            // Clamped to 2 or 3 and sent as 0 or 1.
            decimals -= 2;

            string sA = "=";
            sA += decimals.ToString();
            this.OutportSetCommand((ushort)BDivCodes.SET_DECIMALS, 300, sA);
            return true;
        }

        public bool SetAPO(Int32 minutes)
        {
            if (minutes < 0) minutes = 0;
            if (minutes > 30) minutes = 30;
            // Clamped to 0..30 minutes and shifted left by 2, so 10 minutes is sent as "=40"; the
            // code 13 parser shifts it back.
            minutes <<= 2;

            string sA = "=";
            sA += minutes.ToString();
            this.OutportSetCommand((ushort)BDivCodes.SET_APO_TIME, 300, sA);
            return true;
        }

        /// <summary>
        /// Sends the packed hysteresis key as a decimal number.
        /// </summary>
        public bool SetHysterese(UInt16 hyst)
        {
            string sA = "=";
            sA += hyst.ToString();
            this.OutportSetCommand((ushort)BDivCodes.SET_HYSTERESE, 300, sA);
            return true;
        }
        /// <summary>
        /// Packs the four parts with Hyst2Key: Up 3, Down 2, Rem 1 and Auto true give 3072 + 64 + 1
        /// + 32768 = 35905.
        /// </summary>
        public bool SetHysterese(byte Up, byte Down, byte Rem, bool Auto)
        {
            return this.SetHysterese(Hyst2Key(Up, Down, Rem, Auto));
        }
        /// <summary>
        /// Writes m_Memory from index 0 to device memory at Adr, in chunks of at most 8 bytes. Each
        /// chunk is a SET_TRANSFER "=address,count" followed by SET_MEMORY with the bytes as hex.
        /// Adr 32768 with Len 20 gives chunks of 8, 8 and 4 at 32768, 32776 and 32784, and Len 0
        /// sends nothing.
        /// </summary>
        public bool SetMemory(UInt16 Adr, UInt16 Len)
        {
            UInt32 a = Adr;
            UInt32 n = 0;
            string sA;

            // Adr + Len is computed as int, so the end address cannot wrap at 16 bits.
            while (a < Adr + Len)
            {
                n = (UInt32)(Adr + Len - a);
                if (n > 8) n = 8;
                UInt32 d;
                Int32 i;
                sA = "=" + a.ToString() + "," + n.ToString();
                this.OutportSetCommand((ushort)BDivCodes.SET_TRANSFER, sA);

                sA = "=";
                for (i = 0; i < n; ++i)
                {
                    // i + a - Adr is the position in m_Memory, so the chunks read consecutive
                    // parts starting at index 0.
                    d = this.m_Memory[i + a - Adr];
                    // Two uppercase hex digits per byte, high nibble first, so 0x2C becomes "2C",
                    // the form ReadGetArgument expects.
                    sA += "0123456789ABCDEF"[(int)(d >> 4)];
                    sA += "0123456789ABCDEF"[(int)(d & 0x0f)];
                }
                this.OutportSetCommand((ushort)BDivCodes.SET_MEMORY, 200, sA);
                a += n;
            }
            return true;
        }


        /// <summary>
        /// Same chunking as SetMemory, but each chunk ends with SET_FLASH, which has an 800 ms
        /// timeout, and WaitReady is called explicitly before each command.
        /// </summary>
        public bool SetFlash(UInt16 Adr, UInt16 Len)
        {
            UInt32 a = Adr;
            UInt32 n = 0;
            string sA;

            while (a < Adr + Len)
            {
                n = (UInt32)(Adr + Len - a);
                if (n > 8) n = 8;
                UInt32 d;
                Int32 i;
                sA = "=" + a.ToString() + "," + n.ToString();
                this.WaitReady();
                this.OutportSetCommand((ushort)BDivCodes.SET_TRANSFER, sA);

                sA = "=";
                for (i = 0; i < n; ++i)
                {
                    d = this.m_Memory[i + a - Adr];
                    sA += "0123456789ABCDEF"[(int)(d >> 4)];
                    sA += "0123456789ABCDEF"[(int)(d & 0x0f)];
                }
                this.WaitReady();
                this.OutportSetCommand((ushort)BDivCodes.SET_FLASH, 800, sA);

                a += n;
            }
            return true;
        }

        public bool SetClearAcknowledge()
        {
            this.OutportSetCommand((ushort)BDivCodes.SET_RS232_RESET, "");
            return true;
        }
        public bool PressZeroKey()
        {
            this.OutportSetCommand((ushort)BDivCodes.SET_PRESS_ZERO, "");
            return true;
        }
        #endregion

        #region public Funktion GET
        /// <summary>
        /// Liefert das aktuelle Titriervolumen und setzt den Zähler auf Null.
        /// </summary>
        public bool GetVolumeAndPressZeroKey()
        {
            // The code 7 reply is decoded like the titration volume and reported as
            // CB_TitrationVolume; this call does not wait for it.
            this.OutportGetCommand((ushort)BDivCodes.GET_AND_ZERO);
            return true;
        }
        /// <summary>
        /// The reply updates m_PistonPos; the call does not wait for it.
        /// </summary>
        public void GetPiston()
        {
            this.OutportGetCommand((ushort)BDivCodes.GET_PISTON);
        }
        /// <summary>
        /// Liest einen Block
        /// vom BrandROM in den Puffer.
        /// </summary>
        public void GetMemory(UInt16 Adr, UInt16 Len)
        {
            // Sends three commands in order: SET_TRANSFER with the address and length,
            // GET_TRANSFER so the parser learns m_TransferLen, then GET_MEMORY.
            string sA;
            sA = "=" + Adr.ToString() + ',' + Len.ToString();
            this.WaitReady();
            this.OutportSetCommand((ushort)BDivCodes.SET_TRANSFER, sA);
            this.WaitReady();
            this.OutportGetCommand((ushort)BDivCodes.GET_TRANSFER);
            this.WaitReady();
            // Clears the reply parser before the memory request.
            DevIn.Clear();
            // The timeout grows with the length at 3 ms per byte plus 200, so Len 100 gives 500
            // ms. The method returns without waiting for this reply.
            this.OutportGetCommand((ushort)BDivCodes.GET_MEMORY, Len * 3u + 200u);

        }

        /// <summary>
        /// Does not wait; the reply fills the four firmware fields.
        /// </summary>
        public void GetFirmware()
        {
            this.OutportGetCommand((ushort)BDivCodes.GET_FIRMWARE);
        }
        public void GetFirmware(out double FwAAE, out double FwWAM)
        {
            this.GetFirmware();
            this.WaitReady();
            // The minor number counts as hundredths, so main 2 and sub 5 give 2.05. The result of
            // WaitReady is not checked.
            FwAAE = m_FwAAE_main + m_FwAAE_sub / 100.0;
            FwWAM = m_FwWAM_main + m_FwWAM_sub / 100.0;
        }

        /// <summary>
        /// Prüft ob ein Doppelklick im Gang ist.
        /// </summary>
        public void GetDblClick()
        {
            // The reply reaches NewAction as CB_GetDblClick, with the semicolon list in sValue.
            this.OutportGetCommand((ushort)BDivCodes.GET_DBL_CLICK);
        }

        /// <summary>
        /// Funktion liefert das Ergebnisses einer nachträglichen Dosierung.
        /// </summary>
        public void GetUndoVolume()
        {
            // Set beforehand because the code 9 parser does not set EventType.
            this.m_EvtArgs.EventType = BDivCallback.CB_UndoVolume;
            this.OutportGetCommand((ushort)BDivCodes.GET_UNDO_VOLUME);
        }
        public void GetUndoVolume(out double Volume)
        {
            // Converts the raw thousandths to millilitres, so 2500 gives 2.5; the result of
            // WaitReady is not checked.
            this.GetUndoVolume();
            this.WaitReady();
            Volume = m_UndoVolume / 1000.0;
        }
        /// <summary>
        /// Funktion liefert das letzte Titriervolumen.
        /// </summary>
        public void GetTitrationVolume()
        {
            // Returns at once; the reply updates m_ActualVolume and dValue.
            this.m_EvtArgs.EventType = BDivCallback.CB_TitrationVolume;
            this.OutportGetCommand((ushort)BDivCodes.GET_TIT_VOLUME);
        }
        /// <summary>
        /// Blocking form: after the wait, the raw thousandths are divided by 1000, with no check of
        /// WaitReady's result.
        /// </summary>
        public void GetTitrationVolume(out double Volume)
        {
            GetTitrationVolume();
            WaitReady();
            Volume = m_ActualVolume / 1000.0;
        }
        public void GetSerialNumber()
        {
            this.m_BDivCallback = BDivCallback.CB_SerialNumber;
            // ROM-data request with a 10000 ms timeout.
            this.OutportGetCommand((ushort)BDivCodes.GET_ROM_DATA, 10000);
        }
        public void GetSerialNumber(out string SerNum)
        {
            this.GetSerialNumber();
            if (WaitReady())
            {
                // Falls back to "" when WaitReady reports an error or a timeout.
                SerNum = m_SerialNumber.TrimEnd(new char[] { '\0', '\xFF' });
            }
            else
            {
                SerNum = "";
            }
        }
        /// <summary>
        /// Funktion liefert die ausgelesenen Einstellungen von der Pipette.
        /// </summary>
        public void GetUCAL()
        {
            // Code 13 with CB_UserCAL, so the reply puts the user calibration, in millilitres,
            // into dValue.
            this.m_BDivCallback = BDivCallback.CB_UserCAL;
            this.OutportGetCommand(13);
        }
        public void GetUCAL(out double UserCAL)
        {
            GetUCAL();
            if (WaitReady())
            {
                // dValue outlasts the RDY, which resets only EventType, so it still holds this
                // reply's value.
                UserCAL = m_EvtArgs.dValue;
            }
            else
            {
                UserCAL = 0;
            }
        }
        public void GetTypeAndDP()
        {
            m_BDivCallback = BDivCallback.CB_DeviceType;
            this.OutportGetCommand(13); // cmd 13
        }
        public void GetTypeAndDP(out UInt32 TypeAndDP)
        {
            this.GetTypeAndDP();
            if (WaitReady())
            {
                // dValue holds the nominal volume here, so the result is 10, 25, 50, 100 or 0.
                TypeAndDP = Convert.ToUInt32(m_EvtArgs.dValue);
            }
            else
            {
                TypeAndDP = 0;
            }
        }
        /// <summary>
        /// Sends code 13 without changing m_BDivCallback; the reply still updates every decoded
        /// field.
        /// </summary>
        public void GetLongTermValues()
        {
            this.OutportGetCommand(13); // cmd 13
        }
        /// <summary>
        /// The code 12 reply fills the serial number, PA number, calibration date and GLP offsets.
        /// </summary>
        public void GetFlashConstants()
        {
            this.m_BDivCallback = BDivCallback.CB_FlashConstants;
            this.OutportGetCommand((ushort)BDivCodes.GET_ROM_DATA); // cmd 12
        }
        /// <summary>
        /// Blocks for the three request rounds run by the Constants getter.
        /// </summary>
        public void GetDeviceConstants(out BrandBDivDevice.BDivConstants c)
        {
            c = Constants;
        }
        #endregion
        #endregion

        /// <summary>
        /// Packs the stored hysteresis fields into the same bit layout as the parameter overload
        /// below.
        /// </summary>
        private UInt16 Hyst2Key()
        {
            UInt16 key;
            key = (UInt16)(m_HystUp << 10);// bit14..10
            key += (UInt16)(m_HystDown << 5);  // bit9..5
            key += (UInt16)m_HystRem; // bit4..0 

            if (m_AutoHyst) key += 0x8000; // bit15

            return key;
        }

        private UInt16 Hyst2Key(UInt16 Up, UInt16 Down, UInt16 Rem, bool Auto)
        {
            UInt16 key;

            // The fields are added without masking, so a value above 31 spills into the next
            // field.
            key = (UInt16)(Up << 10);// bit14..10
            key += (UInt16)(Down << 5);  // bit9..5
            key += Rem; // bit4..0 

            if (Auto) key += 0x8000; // bit15

            return key;
        }
        /// <summary>
        /// Reverses Hyst2Key: 35905 (0x8C41) gives Up 3, Down 2, Rem 1 and AutoHyst true.
        /// </summary>
        private void Key2Hyst(UInt16 Key)
        {
            m_HystUp = (Int16)((Key & 0x7C00) >> 10);
            m_HystDown = (Int16)((Key & 0x03E0) >> 5);
            m_HystRem = (Int16)(Key & 0x001F);
            m_AutoHyst = ((Key & 0x8000) != 0);
        }
    }
}
