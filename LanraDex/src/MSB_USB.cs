/*
 * Drives a board over a serial port using CRLF-terminated text lines. The port's DataReceived
 * handler reads complete lines and either raises Receive or, while Serve is waiting, hands the
 * line to Serve through two AutoResetEvents. The constructor opens the port, waits for the board
 * and sends "slo 01"; only the exact reply "[slo] OK" leaves it connected. Close sends "slo 00"
 * before closing the port. Exceptions in these paths are swallowed and show only as isConnected
 * returning false or Serve returning an empty string.
 */
using System;
using System.Threading;
using System.IO.Ports; //SerialPort

namespace LanraDex
{
    public interface IMSB
    {
        event MSBLineHandler Receive;

        bool isConnected();
        void Send(string toSend);
        string Serve(string toSend);
        void Close();
    }

    public class MSB_USB : IMSB
    {
        public event MSBLineHandler Receive;

        const int timeout = 1000;

        SerialPort _serialPort;

        bool _initialized;
        AutoResetEvent _lineReceived = new AutoResetEvent(false);
        AutoResetEvent _lineRead = new AutoResetEvent(false);

        bool _waitingForLine = false;

        string _serveCommand;
        string _lastLineReceived;

        public MSB_USB(string commport)
        {
            // Open serial port
            try
            {

                // 115200 baud, 8 data bits, no parity, one stop bit, no handshaking, with RTS
                // raised.
                _serialPort = new SerialPort(commport, 115200);

                _serialPort.BaudRate = 115200;
                _serialPort.Parity = Parity.None;
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                _serialPort.DataBits = 8;
                _serialPort.NewLine = "\r\n";
                _serialPort.DiscardNull = false;
                _serialPort.RtsEnable = true;

                _serialPort.DataReceived += _serialPort_DataReceived;

                // In the DataReceived loop, ReadLine gives up after 500 ms without a complete
                // line, and the caught exception ends the loop.
                _serialPort.ReadTimeout = 500;
                _serialPort.WriteTimeout = 500;

                // Open serial port
                _initialized = false;
                if (_serialPort.IsOpen)
                {
                    _serialPort.Close();
                    Thread.Sleep(timeout);
                }
                _serialPort.Open();

                // Wait for board
                Thread.Sleep(timeout);
                _initialized = true;

                // Initialize board
                string response = Serve("slo 01");
                if (!response.Equals("[slo] OK")) _initialized = false;
            }
            catch { Close(); }
        }

        void _onLineReceived(string line)
        {
            if (_initialized && !_waitingForLine)
                if (Receive != null) Receive(this, new MSBLineArgs(line));
            _lastLineReceived = line;

            if (_waitingForLine)
            {
                _lineReceived.Set();
                // Blocks the serial event thread until Serve has copied the line, so the next line
                // cannot overwrite _lastLineReceived first.
                _lineRead.WaitOne();
            }
        }

        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (_initialized && e.EventType == SerialData.Chars)
                try
                {
                    while (true)
                    {
                        // Keeps reading while complete lines are available; an empty line ends the
                        // loop.
                        string line = _serialPort.ReadLine();
                        if (line.Length > 0)
                            _onLineReceived(line);
                        else break;
                    }
                }
                catch { }
        }

        public void Send(string toSend)
        {
            try
            {
                if (_initialized)
                    _serialPort.WriteLine(toSend);
            }
            catch { }
        }

        public string Serve(string toSend)
        {
            try
            {
                if (_initialized)
                {
                    lock (this)
                    {
                        // Only one Serve may wait at a time; a concurrent call returns an empty
                        // string immediately.
                        if (_waitingForLine) return "";
                        _waitingForLine = true;
                    }

                    if (toSend.Length < 3)
                    {
                        _waitingForLine = false;
                        return "";
                    }
                    _serveCommand = toSend.Substring(0, 3);

                    Send(toSend);
                    
                    // For example, "slo 01" sets _serveCommand to "slo", and only a reply
                    // beginning "[slo" within timeout ms is returned.
                    if (!_lineReceived.WaitOne(timeout, false))
                    {
                        _waitingForLine = false;
                        return "";
                    }
                    string reply = _lastLineReceived;
                    _lineRead.Set();
                    _waitingForLine = false;

                    if (reply.StartsWith("[" + _serveCommand))
                        return reply;
                    return "";
                }
                else return "";
            }
            catch { return ""; }
        }

        public bool isConnected()
        {
            return _initialized;
        }

        public void Close()
        {
            try
            {
                // Send still writes here because _initialized is cleared only afterwards.
                Send("slo 00");

                _initialized = false;
                _serialPort.Close();
            }
            catch { }
        }
    }

    public delegate void MSBLineHandler(object sender, MSBLineArgs e);

    /// <summary>
    /// Carries one raw line from MSB_USB; MSBControl_USB adds the "&lt;" or "&gt;" direction prefix
    /// before passing it on.
    /// </summary>
    public class MSBLineArgs : EventArgs
    {
        public string line;
        public MSBLineArgs(string lineReceived)
        {
            line = lineReceived;
        }
    }
}
