/*
 * Exercises MSBControl_REM against the board over TCP, against a bare TcpListener that stays
 * silent, and against a port where nothing listens. It checks Serve replies against Receive
 * events, the report of a lost connection, exclusive-access keys, and whether Serve is free again
 * after a short command or a timeout.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using LanraDex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J8, J9, M1 and M3 on MSBControl_REM.
    /// </summary>
    public class RemoteLinkTests
    {
        [Fact]
        public void ServeGetsItsReplyOtherLinesReachReceiveAndALostConnectionIsReported()
        {
            using (Board board = Board.OverTcp())
            {
                MSBControl_REM msb = new MSBControl_REM("127.0.0.1", board.Port);
                List<string> received = new List<string>();
                msb.Receive += (sender, e) => { lock (received) received.Add(e.line); };
                bool lost = false;
                // The flag is set on whichever thread raises ConnectionLost, and Until polls it.
                msb.ConnectionLost += () => lost = true;
                Assert.True(msb.isConnected());

                // The reply to Serve does not reach Receive: after the Send, received holds only
                // the reply to xyz.
                Assert.Equal("[abc] OK", msb.Serve("abc 1"));
                msb.Send("xyz 2");
                Assert.True(Board.Until(() => { lock (received) return received.Count == 1; }));
                Assert.Equal("[xyz] OK", received[0]);

                // After this command the test expects the connection to drop, which shows in
                // ConnectionLost and isConnected. Close is still called afterwards.
                msb.Send("slo 00");
                Assert.True(Board.Until(() => lost));
                Assert.False(msb.isConnected());
                msb.Close();
            }
        }

        [Fact]
        public void ConnectingWhereNothingListensIsNotConnectedAndCloses()
        {
            // Close must also work on a control that never connected.
            MSBControl_REM msb = new MSBControl_REM("127.0.0.1", Board.FreePort());
            Assert.False(msb.isConnected());
            msb.Close();
        }

        [Fact]
        public void ExclusiveAccessLetsOnlyTheKeyThrough()
        {
            using (Board board = Board.OverTcp())
            {
                MSBControl_REM msb = new MSBControl_REM("127.0.0.1", board.Port);
                // The key is expected to be 256 capital letters. While the key is held, a second
                // request gets an empty string.
                string key = msb.openExclusiveAccess();
                Assert.Matches(new Regex("^[A-Z]{256}$"), key);
                Assert.True(msb.isExclusiveAccessSet());
                Assert.Equal("", msb.openExclusiveAccess());

                // Without the key, Send is dropped and Serve returns an empty string. WaitFor on
                // the later keyed line gives the board time to log any earlier lines before their
                // absence is checked.
                msb.Send("lost 1");
                Assert.Equal("", msb.Serve("abc 1"));
                Assert.Equal("[abc] OK", msb.Serve("abc 2", key));
                msb.Send("key 3", key);
                board.WaitFor("key 3");
                Assert.Null(board.Find("lost 1"));
                Assert.Null(board.Find("abc 1"));

                // Keys are compared case by case, so the lowercased key does not release access.
                msb.closeExclusiveAccess(key.ToLower());
                Assert.True(msb.isExclusiveAccessSet());
                msb.closeExclusiveAccess(key);
                Assert.False(msb.isExclusiveAccessSet());
                Assert.Equal("[abc] OK", msb.Serve("abc 4"));
                msb.Close();
            }
        }

        [Fact]
        public void ServeIsFreeAgainAfterAShortCommandOrATimeout()
        {
            using (Board board = Board.OverTcp())
            {
                MSBControl_REM msb = new MSBControl_REM("127.0.0.1", board.Port);
                // A two-letter command returns an empty string, and the next Serve still gets its
                // reply.
                Assert.Equal("", msb.Serve("ab"));
                Assert.Equal("[abc] OK", msb.Serve("abc 1"));
                msb.Close();
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            MSBControl_REM silent = new MSBControl_REM("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                StreamReader reader = new StreamReader(peer.GetStream());
                StreamWriter writer = new StreamWriter(peer.GetStream());
                // The peer never answers, so Serve returns an empty string after its timeout. The
                // next line shows that the command was still written.
                Assert.Equal("", silent.Serve("abc 1"));
                Assert.Equal("abc 1", reader.ReadLine());

                // The peer answers only once the command has come, so the answer is awaited.
                System.Threading.Tasks.Task.Run(() => { reader.ReadLine(); writer.Write("[xyz] OK\n"); writer.Flush(); });
                // The second Serve gets its answer, which shows the timed-out call left Serve
                // free.
                Assert.Equal("[xyz] OK", silent.Serve("xyz 2"));
            }
            silent.Close();
            listener.Stop();
        }
    }
}
