// Stand-in for what Mono's SerialPort lacks: it never raises DataReceived. Compiled into the
// library on non-Windows builds only, this class shadows the framework's SerialPort for
// BrandSerialPort (warning CS0436) and raises DataReceived from a background thread while bytes
// wait.
extern alias sys;

using System.Reflection;
using System.Threading;

namespace System.IO.Ports
{
    public class SerialPort : sys::System.IO.Ports.SerialPort
    {
        public new event SerialDataReceivedEventHandler DataReceived;

        public new void Open()
        {
            base.Open();
            Thread pump = new Thread(Pump);
            pump.IsBackground = true;
            pump.Start();
        }

        private void Pump()
        {
            SerialDataReceivedEventArgs chars = (SerialDataReceivedEventArgs)Activator.CreateInstance(
                typeof(SerialDataReceivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { SerialData.Chars }, null);
            try
            {
                while (IsOpen)
                {
                    SerialDataReceivedEventHandler handler = DataReceived;
                    if (handler != null && BytesToRead > 0)
                        handler(this, chars);
                    Thread.Sleep(10);
                }
            }
            catch (InvalidOperationException)
            {
                // the port was closed meanwhile
            }
        }
    }
}
