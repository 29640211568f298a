/*
 * Defines IMSBControl, the operations shared by the TCP and serial controllers, and implements it
 * over a serial IMSB. Each line sent is echoed to Receive prefixed "> ", and each line received or
 * non-empty Serve reply is echoed prefixed "< ", so listeners see both directions. Exclusive
 * access acts as a key gate. Once opened, key-less Send and Serve are ignored until
 * closeExclusiveAccess gets the matching key or Close resets the flag.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace LanraDex
{
    /// <summary>
    /// In both implementations here, keyed Send and Serve run only when the passed key equals the
    /// one returned by openExclusiveAccess. Key-less ones run only while no exclusive access is
    /// held.
    /// </summary>
    public interface IMSBControl
    {
        event MSBControlLineHandler Receive;

        bool isConnected();
        void Send(string toSend);
        string Serve(string toSend);
        void Close();
        
        string openExclusiveAccess();
        void closeExclusiveAccess(string accessKey);
        bool isExclusiveAccessSet();
        void Send(string toSend, string accessKey);
        string Serve(string toSend, string accessKey);
    }

    public class MSBControl_USB : IMSBControl
    {
        public event MSBControlLineHandler Receive;

        IMSB _msb;

        bool _isExclusiveAccessSet = false;
        string _accessKey;

        public MSBControl_USB(string commport)
        {
            // Port setup and board initialization happen inside the MSB_USB constructor, which
            // catches failures and leaves the device unconnected.
            _msb = new MSB_USB(commport);
            _msb.Receive += MSB_Receive;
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
                    ch = Convert.ToChar(65 + buffer[0] % 26);
                    builder.Append(ch);
                }
            }

            return builder.ToString();
        }

        private void MSB_Receive(object sender, MSBLineArgs e)
        {
            if (Receive != null) Receive(this, new MSBControlLineArgs("< " + e.line));
        }

        public void Send(string toSend)
        {
            if (!_isExclusiveAccessSet)
            {
                if (Receive != null) Receive(this, new MSBControlLineArgs("> " + toSend));
                _msb.Send(toSend);
            }
        }

        public string Serve(string toSend)
        {
            if (!_isExclusiveAccessSet)
            {
                if (Receive != null) Receive(this, new MSBControlLineArgs("> " + toSend));
                // The reply is echoed here because MSB_USB does not raise its own Receive for a
                // line consumed by Serve.
                string response = _msb.Serve(toSend);
                if (response != "")
                    if (Receive != null) Receive(this, new MSBControlLineArgs("< " + response));
                return response;
            }
            return "";
        }

        public bool isConnected()
        {
            return _msb.isConnected();
        }

        public void Close()
        {
            // Closing also drops exclusive access, though the stored key is left in place.
            _isExclusiveAccessSet = false;
            _msb.Close();
        }

        public bool isExclusiveAccessSet()
        {
            return _isExclusiveAccessSet;
        }

        public string openExclusiveAccess()
        {
            if (_isExclusiveAccessSet)
                return "";
            _isExclusiveAccessSet = true;
            // The same 256-letter key scheme as the TCP controller; the key is returned only to
            // the caller that opened access.
            _accessKey = randomString(256);
            return _accessKey;
        }

        public void closeExclusiveAccess(string accessKey)
        {
            if (accessKey.Equals(_accessKey))
            {
                _accessKey = "";
                _isExclusiveAccessSet = false;
            }
        }

        public void Send(string toSend, string accessKey)
        {
            if (accessKey.Equals(_accessKey))
            {
                if (Receive != null) Receive(this, new MSBControlLineArgs("> " + toSend));
                _msb.Send(toSend);
            }
        }

        public string Serve(string toSend, string accessKey)
        {
            if (accessKey.Equals(_accessKey))
            {
                if (Receive != null) Receive(this, new MSBControlLineArgs("> " + toSend));
                string response = _msb.Serve(toSend);
                if(response != "")
                    if (Receive != null) Receive(this, new MSBControlLineArgs("< " + response));
                return response;
            }

            return "";
        }
    }
}
