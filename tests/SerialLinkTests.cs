/*
 * The same link checks on MSBControl_USB over a pty. Here Receive also reports the control's own
 * sent lines, each with a prefix.
 */
using System.Collections.Generic;
using LanraDex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J7 and M1 on the serial link, against the board stand-in on a pty (net10.0 only, F4 and F5).
    /// </summary>
    public class SerialLinkTests
    {
        [Fact]
        public void HandshakeServeSendAndClose()
        {
            using (Board board = Board.OnPty())
            {
                MSBControl_USB msb = new MSBControl_USB(board.Pty);
                List<string> received = new List<string>();
                msb.Receive += (sender, e) => { lock (received) received.Add(e.line); };
                Assert.True(msb.isConnected());
                // Opening the port writes a line that the board logs as slo 01; Close later writes
                // slo 00.
                board.WaitFor("slo 01");

                Assert.Equal("[abc] OK", msb.Serve("abc 1"));
                msb.Send("xyz 2");
                Assert.True(Board.Until(() => { lock (received) return received.Contains("< [xyz] OK"); }));
                // Sent lines arrive with "> " and replies with "< ", including Serve's own reply,
                // all in order.
                lock (received)
                    Assert.Equal(new[] { "> abc 1", "< [abc] OK", "> xyz 2", "< [xyz] OK" }, received);

                msb.Close();
                board.WaitFor("slo 00");
                Assert.False(msb.isConnected());
            }
        }

        [Fact]
        public void ServeIsFreeAgainAfterAShortCommand()
        {
            using (Board board = Board.OnPty())
            {
                MSBControl_USB msb = new MSBControl_USB(board.Pty);
                Assert.Equal("", msb.Serve("ab"));
                Assert.Equal("[abc] OK", msb.Serve("abc 1"));
                msb.Close();
            }
        }
    }
}
