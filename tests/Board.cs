using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The board stand-in (stubs/board.sh) served by socat, over TCP on 127.0.0.1 or on a pty.
    /// </summary>
    public sealed class Board : IDisposable
    {
        private readonly Process socat;
        private readonly List<string> output = new List<string>();

        /// <summary>The TCP port, or the pty's path, the board is served on.</summary>
        public readonly int Port;
        public readonly string Pty;

        private Board(string listen, int port)
        {
            Port = port;
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "board.sh");
            socat = Process.Start(new ProcessStartInfo("socat", "-d -d " + listen + " \"EXEC:'bash " + script + "'\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            socat.ErrorDataReceived += (sender, e) => { lock (output) { if (e.Data != null) output.Add(e.Data); } };
            socat.BeginErrorReadLine();
            Match pty = Regex.Match(WaitFor(port > 0 ? "listening on" : "PTY is "), "PTY is (\\S+)");
            Pty = pty.Groups[1].Value;
        }

        /// <summary>A port on 127.0.0.1 where nothing listens.</summary>
        public static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public static Board OverTcp()
        {
            int port = FreePort();
            return new Board("TCP-LISTEN:" + port + ",bind=127.0.0.1,reuseaddr,fork", port);
        }

        public static Board OnPty()
        {
            return new Board("PTY,raw,echo=0", 0);
        }

        /// <summary>A line of socat's or of the board's (the lines the board read), or null.</summary>
        public string Find(string text)
        {
            lock (output) return output.Find(line => line.Contains(text));
        }

        public string WaitFor(string text)
        {
            Until(() => Find(text) != null);
            Assert.True(Find(text) != null, "the board never printed " + text);
            return Find(text);
        }

        /// <summary>Polls, pumping the GUI thread's messages, until the condition holds or 5 s pass.</summary>
        public static bool Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 5000) return false;
#if NETFRAMEWORK
                System.Windows.Forms.Application.DoEvents();
#endif
                Thread.Sleep(10);
            }
            return true;
        }

        public void Dispose()
        {
            // Boards forked for connections still open keep socat's stderr open, so the wait is
            // bounded: they end when those connections close.
            if (!socat.HasExited) socat.Kill();
            socat.WaitForExit(1000);
        }
    }
}
