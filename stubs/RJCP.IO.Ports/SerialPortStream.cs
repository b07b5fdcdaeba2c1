// Stands in for the RJCP.IO.Ports package, which is not served here: only the members that
// MonitorApp calls, each handed on to a System.IO.Ports.SerialPort.
using System;
using System.Text;
using System.Threading.Tasks;

namespace RJCP.IO.Ports
{
    public enum Parity { None = 0 }

    public enum StopBits { One = 1 }

    public class SerialPortStream : IDisposable
    {
        private readonly System.IO.Ports.SerialPort serialPort;

        public SerialPortStream(string port, int baud, int data, Parity parity, StopBits stopbits)
        {
            serialPort = new System.IO.Ports.SerialPort(port, baud, (System.IO.Ports.Parity)parity, data, (System.IO.Ports.StopBits)stopbits);
        }

        public Encoding Encoding
        {
            get { return serialPort.Encoding; }
            set { serialPort.Encoding = value; }
        }

        public int ReadTimeout
        {
            get { return serialPort.ReadTimeout; }
            set { serialPort.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return serialPort.WriteTimeout; }
            set { serialPort.WriteTimeout = value; }
        }

        public bool IsOpen => serialPort.IsOpen;

        public void Open() => serialPort.Open();

        public void Write(string text) => serialPort.Write(text);

        /// <summary>
        /// Returns the bytes the port has, up to count; throws TimeoutException when nothing came
        /// within ReadTimeout ms.
        /// </summary>
        public Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            return Task.Run(() => serialPort.Read(buffer, offset, count));
        }

        public void Close() => serialPort.Close();

        public void Dispose() => serialPort.Dispose();
    }
}
