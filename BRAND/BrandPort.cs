/*
 * Base class for a port that links a BrandDevice to its transport. It holds an input and an output
 * FiFoBuffer, error fields and a one-shot watchdog timer whose expiry calls the attached device's
 * Timeout. Here OpenConnection only records the port name and returns false, IsConnected reports
 * no connection, and CloseConnection and SendToDevice do nothing; BrandSerialPort overrides them.
 */
using System;
using System.Timers;


namespace BRAND
{
    // Die Klasse BrandPort soll das Schnittstellenprotokoll zum BRAND-Erweiterungsport
    // vereinfachen. Es muss lediglich eine Klasse initialisiert werden. Danach kann
    // ein Port geöffnet und mit einem Port ein Gerät zur manuellen oder automatisierten
    // Steuerung angetrieben werden.

    public class BrandPort
    {
        /// <summary>
        /// Control bytes of the port protocol; the serial open waits for RDY from the device.
        /// </summary>
        public enum PtkByte:byte
        {
            STX		=	0x02,
            ETX		=	0x03,
            EOT		=	0x04,
            ENQ		=	0x05,
            ACK		=	0x06,
            NAK		=	0x15,
            RDY		=	0x87,
            EVT		=	0x92,
            RST		=	0x99,
        }

        public enum ConnectionType:int
        {
            SerialPort	= 1,
            Funkmodul	= 2,
        }

        public enum OpenError:int
        {
            ERR_NONE				= 0,
            ERR_PORT				= 1,
            ERR_OTHER_PROG			= 2,
            ERR_TIMEOUT_BDIV		= 3,
            ERR_ALREADY_OPEN		= 4,
            ERR_UNKNOWN				= 5,
        }


        #region "Getter / Setter"
        public virtual bool IsConnected
        {
            get
            {
                return false;
            }
        }
        #endregion

        public FiFoBuffer m_DevIn = new FiFoBuffer (2512);
        public FiFoBuffer m_DevOut = new FiFoBuffer (2512);
        public uint m_UI32err;
        public string m_TextErr;
        public string m_PortName;
        public Timer Watchdog;
        public ConnectionType PortType;

        public BrandDevice Device;

        public BrandPort()
        {
            m_UI32err = 0;
            m_TextErr = "No Error(s) detected!";
            Watchdog = new Timer();
            Watchdog.Enabled = false;
            Watchdog.Interval = 2000;
            Watchdog.Elapsed += new ElapsedEventHandler(OnWatchdog);
        }

        /// <summary>
        /// AutoReset false makes each start fire Elapsed only once. The interval is in
        /// milliseconds, so 1500 fires one timeout 1.5 s later unless StopWatchdog runs first.
        /// </summary>
        public void StartWatchdog(uint toms)
        {
            Watchdog.Interval = toms;
            Watchdog.AutoReset = false;
            Watchdog.Start();
        }

        public void StopWatchdog()
        {
            Watchdog.Stop();
        }

        public void OnWatchdog(Object source, ElapsedEventArgs e)
        {
            // Runs on a timer thread, and Device must be set by then or the call throws.
            Device.Timeout();
        }

        // Virtual methodes. Port driver must override these methodes
        public virtual bool OpenConnection(string PortName)
        {
            m_PortName = PortName;
            return false;
        }
        public virtual void CloseConnection()
        {
        }
        public virtual void SendToDevice(byte[] cmd, int len, uint toms)
        {
        }
    }
}
