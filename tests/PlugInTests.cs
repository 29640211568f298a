/*
 * Checks that a ScatterStudioPlugIn subclass gets lines read by MSBControl_REM on the GUI thread,
 * and gets none once it is disposed. A bare TcpListener plays the device, so the test writes the
 * raw lines itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LanraDex;
using ScatterStudio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J4: the plug-in base class hands the device's lines to the GUI thread until it is disposed.
    /// </summary>
    public class PlugInTests
    {
        /// <summary>
        /// Records each line and the id of the thread that OnReceiveInGuiThread ran on.
        /// </summary>
        private class Probe : ScatterStudioPlugIn
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<int> Threads = new List<int>();

            public Probe(IMSBControl msb) : base(msb)
            {
            }

            protected override void OnReceiveInGuiThread(IMSBControl msb, string line)
            {
                Lines.Add(line);
                Threads.Add(Thread.CurrentThread.ManagedThreadId);
            }
        }

        [Fact]
        public void LinesFromTheReaderThreadReachTheGuiThreadUntilDisposed()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            MSBControl_REM msb = new MSBControl_REM("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            List<string> reachedDevice = new List<string>();
            // This handler counts lines that reach the device control apart from the plug-in. That
            // lets the test wait for the second line even though the probe must not see it.
            msb.Receive += (sender, e) => { lock (reachedDevice) reachedDevice.Add(e.line); };
            Probe probe = new Probe(msb);
            Form form = Gui.Show(probe);
            using (TcpClient device = listener.AcceptTcpClient())
            {
                StreamWriter writer = new StreamWriter(device.GetStream());
                writer.Write("first\n");
                writer.Flush();
                Assert.True(Board.Until(() => probe.Lines.Count == 1));
                Assert.Equal("first", probe.Lines[0]);
                // The test thread created and shows the form, so a matching id means the line was
                // marshalled onto it.
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, probe.Threads[0]);

                // Disposing the form also disposes the probe it contains.
                form.Dispose();
                writer.Write("second\n");
                writer.Flush();
                Assert.True(Board.Until(() => { lock (reachedDevice) return reachedDevice.Count == 2; }));
                Assert.Equal(new[] { "first" }, probe.Lines);
                // Disposing a plug-in must leave the device connection open.
                Assert.True(msb.isConnected());
            }
            msb.Close();
            listener.Stop();
        }
    }
}
