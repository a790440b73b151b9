/*
 * Base class for a device attached to a BRAND port. It connects itself to a serial port, receives
 * the port's incoming bytes through ParseNewData and learns of expired send timeouts through
 * Timeout. Connect creates a BrandSerialPort and links the two both ways, with the port stored in
 * IoPort and the device in the port's Device field. The port's data handler then calls
 * ParseNewData, and its watchdog timer calls Timeout.
 */
using System;

namespace BRAND
{
        public abstract class BrandDevice
        {
            public enum DeviceError:ushort
            {
                ERR_NONE				= 0,
                ERR_INVALID_FNCODE		= 1001,
                ERR_TIMEOUT				= 1002,
                ERR_POINTER				= 1003,
                ERR_EMPTY				= 1004,
                ERR_FORMAT				= 1005,
                ERR_CODE				= 1006,
                ERR_STRCUT				= 1007,
                ERR_ARGUMENT			= 1008,
                ERR_CONFIRM				= 1009,
                ERR_NAK					= 1010,
                ERR_OPEN_COM			= 1011,
                ERR_INT_RS232			= 1012,
                ERR_IS_OPEN				= 1013,
                ERR_BUFLEN				= 1014,
                ERR_PORT				= 1015,
                ERR_MEMORY				= 1016,
                ERR_ISBUSY				= 1017,
                ERR_UNKNOWN				= 1100,
                ERR_BCC					= 1500,
            }

            public enum DeviceId:int
            {
                DTYP_UNKNOWN		= 0,
                DTYP_HSe			= 1,
                DTYP_TFPe			= 2,
                DTYP_BDiv			= 3,
            }

            #region "Getter / Setter"
            public  DeviceId DeviceType
            {
                get
                {
                    return m_Type;
                }
            }
            /// <summary>
            /// False when no port was ever attached; otherwise the port decides, which for a serial
            /// port means whether it is open.
            /// </summary>
            public  bool IsConnected
            {
                get
                {
                    if (IoPort == null)
                        return false;

                    return IoPort.IsConnected;
                }
            }
            #endregion

            protected DeviceId m_Type;
            public BrandPort IoPort;
            protected string SerNum;



            /// <summary>
            /// Called from the port's watchdog on a timer thread when a reply did not arrive within
            /// the time passed to SendToDevice.
            /// </summary>
            public abstract void Timeout();

            public BrandDevice()
            {
                SerNum = "00A0000000";
                IoPort = null;
                m_Type = DeviceId.DTYP_UNKNOWN;
            }
            private static void OnTimeout(Object source, System.Timers.ElapsedEventArgs e)
            {
                System.Console.WriteLine("Hello World!");
            }

            /// <summary>
            /// Tries to connect at once but drops the result of Connect, so callers should check
            /// IsConnected afterwards.
            /// </summary>
            public BrandDevice(string port) : this ()
            {
                Connect(port);
            }

            //  Port User provided methode
            public void Disconnect()
            {
                // IoPort must already be set by a Connect call.
                IoPort.CloseConnection();
            }
            /// <summary>
            /// Port must be at least three characters long, or Substring throws. A name not
            /// starting with COM returns ERR_PORT without creating a port.
            /// </summary>
            public BrandPort.OpenError Connect(string Port)
            {
                // ist es eine serielle Schnittstelle
                if (Port.Substring(0, 3).CompareTo("COM") == 0)
                {
                    BrandSerialPort port = new BrandSerialPort();

                    // Plain "COM" scans all installed ports in ascending order and keeps the first
                    // that answers with RDY.
                    // The device is handed to the port only after the open, so the data
                    // handler leaves the RDY byte to OpenConnection.
                    if (Port.Length > 3)   // exakter Port-Name
                    {
                        IoPort = port;
                        port.OpenConnection(Port);
                        port.Device = this;
                    }
                    else
                    {
                        string[] portlist = BrandUtilities.GetInstalledPorts();
                        foreach (string s in portlist)
                        {
                            if (s.Substring(0, 3).CompareTo("COM") == 0)
                            {
                                // OpenConnection closes any port it fails on, so one object can be
                                // reused for each candidate, and the loop stops at the first port
                                // that answers.
                                if (port.OpenConnection(s))
                                {
                                    break;
                                }
                            }
                        }
                        port.Device = this;
                    }
                    // In the exact-name case IoPort was set before opening and stays set even when
                    // the open fails; only the port's open state decides the return value.
                    if (port.IsConnected)
                    {
                        this.IoPort = port;
                        return BrandPort.OpenError.ERR_NONE;
                    }
                }
                return BrandPort.OpenError.ERR_PORT;
            }

        // Liest den Eingabe-FiFo aus und gibt die Rohdaten auf der Konsole aus.
        public virtual void ParseNewData()
        {
            // Counts down from the bytes waiting now, so a single call empties the buffer.
            for (int cnt = IoPort.m_DevIn.FiFoCount; cnt > 0; cnt--)
            {
                try
                {
                    // Prints each byte value on its own line. A read failure ends the call and
                    // leaves the remaining bytes for the next one.
                    System.Console.WriteLine(IoPort.m_DevIn.FiFoRead());
                }
                // Exceptions sind an dieser Stelle ein Abruch-Kriterium
                catch (System.Exception)
                {
                    return;
                }
            }
        }
    }
}
