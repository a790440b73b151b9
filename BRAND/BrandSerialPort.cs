/*
 * Drives a BRAND device over a serial line set to 9600 baud, 8 data bits, no parity and two stop
 * bits. A port counts as open only when the device answers a raised DTR line with the RDY byte.
 * Every received byte is copied into the input FiFo and then passed on to the attached device.
 * Writes go straight to the line and can arm the base class's watchdog. The data handler ignores
 * input while Device is null, which lets OpenConnection read the RDY byte itself before Connect
 * attaches the device.
 */
using System;
using System.IO.Ports;


namespace BRAND
{
    public class BrandSerialPort : BrandPort
    {

        /// <summary>
        /// Registers the data and error handlers once per object; CloseConnection removes them
        /// again.
        /// </summary>
        private bool InitSerialPort()
        {
            PortType = ConnectionType.SerialPort;

            Connection.BaudRate = 9600;
            Connection.DataBits = 8;
            Connection.DtrEnable = false;
            Connection.Parity = Parity.None;
            Connection.StopBits = StopBits.Two;
            Connection.DataReceived += new SerialDataReceivedEventHandler(OnDevInput);
            Connection.ErrorReceived += new SerialErrorReceivedEventHandler(OnDevError);

            return true;
        }

        // Serielle Schnittstelle "physisch" nach aussen
        protected SerialPort Connection = new SerialPort();

        // Konstruktor des BrandPort-Objektes initialisiert das Objekt
        public BrandSerialPort()
        {
            InitSerialPort();
        }

        // Konstruktor des BrandPort-Objektes öffnet die übergebene serielle Schnittstelle
        public BrandSerialPort(string PortName)
        {
            InitSerialPort();

            Connection.PortName = PortName;
            OpenConnection(PortName);
        }

        #region "Getter / Setter"
        public string COMport
        {
            get
            {
                return Connection.PortName;
            }
        }
        #endregion

        // Öffnet den seriellen Port und versucht die Kommunikation zum Gerät herzustellen 
        // um die Verbindung zu diesem Zeitpunkt als korrekt anzuerkennen
        private static bool sema=false;
        /// <summary>
        /// Nesting depth of OnDevInput, changed only through Interlocked.
        /// </summary>
        private int loop = 0;
        /// <summary>
        /// The static flag is shared by all instances, so while any open is running, every other
        /// call returns false at once. The sequence waits 400 ms after opening, then makes up to
        /// three tries of raising DTR and reading one byte with a 500 ms timeout, pausing 200 ms
        /// after each timeout, about 2.5 s at worst.
        /// </summary>
        public override bool OpenConnection(string port)
        {
            bool retval = false;
            if (sema) // es existiert bereits eine laufende OpenConnection()
                return false;
            sema = true;

            m_UI32err = 0;
            try
            {
                if (Connection.IsOpen)
                    Connection.Close();

                Connection.PortName = port;
                Connection.DtrEnable = false;
                Connection.WriteTimeout = 500;
                Connection.ReadTimeout = 500;
                Connection.Open();

                if (Connection.IsOpen)
                {
                    System.Threading.Thread.Sleep(400);
                    // The first byte received ends the loop: RDY keeps DTR raised, and any other
                    // byte lowers it.
                    for (int i = 0; i < 3; i++)
                    {
                        Connection.DtrEnable = true;
                        try
                        {
                            int eins = Connection.ReadByte();
                            if (eins == (int)BrandPort.PtkByte.RDY)
                            {
                                m_PortName = port;
                                m_TextErr = "No Error(s) detected!";
                            }
                            else
                                Connection.DtrEnable = false;
                            break;
                        }
                        catch (TimeoutException)
                        {
                            Connection.DtrEnable = false;
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                }
                else
                    System.Console.WriteLine("nicht offen");
            }
            catch (UnauthorizedAccessException uae)
            {
                // Each exception ORs its OpenError code into m_UI32err, which is reset at the
                // start, and stores the exception text.
                m_UI32err |= (uint)OpenError.ERR_OTHER_PROG;
                m_TextErr = uae.ToString();
            }
            catch (InvalidOperationException ioe)
            {
                m_UI32err |= (uint)OpenError.ERR_ALREADY_OPEN;
                m_TextErr = ioe.ToString();
            }
            catch (System.IO.IOException ioex)
            {
                m_UI32err |= (uint)OpenError.ERR_UNKNOWN;
                m_TextErr = ioex.ToString();
            }
            catch (TimeoutException te)
            {
                m_UI32err |= (uint)OpenError.ERR_TIMEOUT_BDIV;
                m_TextErr = te.ToString();
            }
            finally
            {
                sema=false;
            }

            // Success is read from DTR, which stays raised only after RDY arrived; otherwise the
            // port is closed and false is returned.
            retval = Connection.DtrEnable;

            if (!retval) 
                Connection.Close();

            return retval;
        }

        // Überschreibt den definierten Close-Call des Treibers für die serielle Schnittstelle
        public override void CloseConnection()
        {
            // Errors are stored in m_UI32err and m_TextErr and never thrown; the handlers are
            // detached even when the port is already closed.
            try
            {
                Connection.DataReceived -= new SerialDataReceivedEventHandler(OnDevInput);
                Connection.ErrorReceived -= new SerialErrorReceivedEventHandler(OnDevError);

                if (Connection.IsOpen)
                {
                    Connection.DtrEnable = false;
                    Connection.Close();
                    Connection.Dispose();
                }
            }
            catch (Exception e)
            {
                m_UI32err |= (uint)OpenError.ERR_UNKNOWN;
                m_TextErr = e.ToString();
            }
        }

        public override bool IsConnected
        {
            get
            {
                return Connection.IsOpen;
            }
        }

        // Überschreibt den CallBack-Handler des seriellen Treibers, wenn neue Daten ankommen
        public void OnDevInput(object sender, SerialDataReceivedEventArgs e)
        {
            // SerialPort raises this on a secondary thread. Input that arrives while Device is
            // null stays in the driver buffer, which is what lets OpenConnection read RDY itself.
            SerialPort sp = sender as SerialPort;

            if (sp == null)
                return;
            if (Device == null)
                return;

            // Counts nested or concurrent handler runs on this port; only the outermost one hands
            // data to the device so ParseNewData is not re-entered.
            int depth = System.Threading.Interlocked.Increment(ref loop);

            switch (e.EventType)
            {
                case SerialData.Chars:
                    // Drains every byte waiting now into m_DevIn. A read failure stops draining,
                    // and the remaining bytes wait for the next event.
                    while (sp.BytesToRead > 0)
                    {
                        try
                        {
                            m_DevIn.FiFoWrite ((byte)Connection.ReadByte());
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                    if (depth == 1)
                        Device.ParseNewData();
                    else
                        Console.WriteLine("Loop - Bedingung {0}:", depth);
                break;
            }
            // Other event types, such as end of file, only change the counter.
            System.Threading.Interlocked.Decrement(ref loop);
        }

        // Überschreibt den CallBack-Handler des seriellen Treibers wenn ein Fehler auftritt
        public void OnDevError(object sender, SerialErrorReceivedEventArgs e)
        {
            // Serial line errors are received but change no state.
            switch (e.EventType)
            {
                case SerialError.RXOver:
                    break;
                case SerialError.Overrun:
                    break;
                case SerialError.RXOver | SerialError.Overrun:
                    break;
                case SerialError.RXParity:
                    break;
                case SerialError.Frame:
                    break;
            }
        }

        // Überladener Aufruf der serielle Schnittstelle des BRAND-Erweiterungsportes
        public override void SendToDevice(byte[] cmd, int len, uint toms)
        {
            // Writes len bytes from the start of cmd with a 1 s write timeout. A non-zero toms
            // arms the one-shot watchdog, so the device's Timeout runs after toms ms unless
            // StopWatchdog is called first; 0 sends without one.
            Connection.WriteTimeout = 1000;
            Connection.Write(cmd, 0, len);

            if (toms > 0)
                StartWatchdog(toms);

            return;
        }
    }
}
