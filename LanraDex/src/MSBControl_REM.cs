/*
 * Talks to a board over TCP, using AsyncStreamWrapper's reader thread for incoming lines. Lines
 * that arrive while no command is pending are forwarded through Receive. Serve sends a command and
 * blocks up to TIMEOUT ms for the next line, which the reader thread hands over through two
 * AutoResetEvents. While exclusive access is held, the key-less Send and Serve do nothing, and
 * only calls carrying the key from openExclusiveAccess go through. Loss of the stream clears the
 * connected state and raises ConnectionLost.
 */
using System;
using System.Timers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;

namespace LanraDex
{
    public class MSBControl_REM : IMSBControl
    {
        /// <summary>
        /// Milliseconds Serve waits for a reply before giving up with an empty string.
        /// </summary>
        private const int TIMEOUT = 1000;
        private TcpClient client;
        private AsyncStreamWrapper asw;
        private bool initialized;

        public event MSBControlLineHandler Receive;
        
        public event StreamClosedDelegate ConnectionLost;
        bool _isExclusiveAccessSet = false;
        string _accessKey;


        /// <summary>
        /// The reader thread sets lineReceived once a reply is stored. Serve sets lineRead after
        /// copying it, which releases the reader thread to read on.
        /// </summary>
        AutoResetEvent lineReceived = new AutoResetEvent(false);
        AutoResetEvent lineRead = new AutoResetEvent(false);

        /// <summary>
        /// True while a Serve call owns the next incoming line; such lines are not raised through
        /// Receive.
        /// </summary>
        bool waitingForLine = false;

        string serveCommand;
        string lastLineReceived;

        /// <summary>
        /// If the connection fails, the error goes to debug output and the object stays unconnected
        /// with no stream wrapper, so Serve returns an empty string and Send writes nothing.
        /// </summary>
        public MSBControl_REM(string ip, int port)
        {
            try
            {

                client = new TcpClient(ip, port);

            }
            catch (SocketException se)
            {
                Debug.WriteLine("connection error: " + se);
                return;
            }

            asw = new AsyncStreamWrapper(client.GetStream());
            asw.ReadLine += new ReadLineDelegate(asw_ReadLine);
            asw.StreamClosed += new StreamClosedDelegate(asw_StreamClosed);
            initialized = true;
        }

        void asw_StreamClosed()
        {
            if (ConnectionLost != null)
                ConnectionLost();
            initialized = false;
        }

        protected void RaiseReceiveEvent(string line)
        {
            if (this.Receive != null)
                this.Receive(this, new MSBControlLineArgs(line));
        }

        
        /// <summary>
        /// Runs on the wrapper's reader thread. While a Serve is waiting, it stores the line,
        /// signals it, and blocks until Serve has copied it, so the next line cannot overwrite
        /// lastLineReceived first.
        /// </summary>
        void asw_ReadLine(string line)
        {
            if (initialized && !waitingForLine)
                RaiseReceiveEvent(line);
            
            
            lastLineReceived = line;

            if (waitingForLine)
            {
                lineReceived.Set();
                lineRead.WaitOne();
            }
        }

        public void Send(string toSend)
        {
            if (!_isExclusiveAccessSet)
            {   Debug.Assert(asw != null, "asw is null!");

                if (asw != null)
                    asw.WriteLine(toSend);
            }
        }

        public string Serve(string toSend)
        {
            if (!_isExclusiveAccessSet)
            {
                if (initialized)
                {
                    lock (this)
                    {
                        // Only one Serve may wait at a time; a concurrent call returns an empty
                        // string at once instead of queuing.
                        if (waitingForLine) return "";
                        waitingForLine = true;
                    }

                    if (toSend.Length < 3)
                    {
                        waitingForLine = false;
                        return "";
                    }
                    // The reply must echo the command's first three characters in brackets. For
                    // example, "slo 01" gives serveCommand "slo" and accepts "[slo] OK"; a reply
                    // that does not start with "[slo" yields an empty string.
                    serveCommand = toSend.Substring(0, 3);

                    Send(toSend);

                    if (!lineReceived.WaitOne(TIMEOUT, false))
                    {
                        waitingForLine = false;
                        return "";
                    }
                    string reply = lastLineReceived;
                    lineRead.Set();
                    waitingForLine = false;

                    if (reply.StartsWith("[" + serveCommand))
                        return reply;
                    return "";
                }
                else return "";
            }
            return "";
        }

        /// <summary>
        /// Clearing asw makes later key-less and keyed Send calls write nothing.
        /// </summary>
        public void Close()
        {
            // After a failed connect there is no client to close.
            asw = null;
            if (client != null)
                client.Close();
        }

        public bool isConnected()
        {
            return initialized;
        }

        #region IMSBControl Members

        /// <summary>
        /// Returns an empty string if access is already held. Otherwise it stores and returns a
        /// fresh 256-letter key, which later keyed calls and closeExclusiveAccess must pass.
        /// </summary>
        public string openExclusiveAccess()
        {
            if (_isExclusiveAccessSet)
                return "";
            _isExclusiveAccessSet = true;
            _accessKey = randomString(256);
            return _accessKey;
        }

        // Gives back the access
        public void closeExclusiveAccess(string accessKey)
        {
            if (accessKey.Equals(_accessKey))
            {
                _accessKey = "";
                _isExclusiveAccessSet = false;
            }
        }

        public bool isExclusiveAccessSet()
        {
            return _isExclusiveAccessSet;
        }

        public void Send(string toSend, string accessKey)
        {
            if (accessKey.Equals(_accessKey))
            {
                Debug.Assert(asw != null, "asw is null!");

                if (asw != null)
                    asw.WriteLine(toSend);
            }
        }

        /// <summary>
        /// Same reply handshake as the key-less Serve, but gated on the access key instead of on
        /// exclusive access being off.
        /// </summary>
        public string Serve(string toSend, string accessKey)
        {
            if (accessKey.Equals(_accessKey))
            {
                if (initialized)
                {
                    lock (this)
                    {
                        if (waitingForLine) return "";
                        waitingForLine = true;
                    }

                    if (toSend.Length < 3)
                    {
                        waitingForLine = false;
                        return "";
                    }
                    serveCommand = toSend.Substring(0, 3);

                    Send(toSend, accessKey);

                    if (!lineReceived.WaitOne(TIMEOUT, false))
                    {
                        waitingForLine = false;
                        return "";
                    }
                    string reply = lastLineReceived;
                    lineRead.Set();
                    waitingForLine = false;

                    if (reply.StartsWith("[" + serveCommand))
                        return reply;
                    return "";
                }
                else return "";
            }
            return "";
        }

        private string randomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            byte[] buffer = new byte[1];
            char ch;
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < size; i++)
                {
                    random.GetBytes(buffer);
                    // Each random byte is reduced modulo 26 and offset from 65, giving an
                    // uppercase letter A to Z. For example, byte 200 gives 200 % 26 = 18, so 83,
                    // which is 'S'.
                    ch = Convert.ToChar(65 + buffer[0] % 26);
                    builder.Append(ch);
                }
            }

            return builder.ToString();
        }
        
        #endregion
    }

}
