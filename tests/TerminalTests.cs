/*
 * Tests the Terminal plug-in's input history and its Clear button, and the colouring of device
 * lines, which the Terminal shares with the SplittedTerminal's left box.
 */
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using LanraDex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J1: the Terminal plug-in on a real MSBControl_REM.
    /// </summary>
    public class TerminalTests
    {
        [Fact]
        public void EnterSendsTheLineTheHistoryKeysRecallItAndClearEmptiesTheOutput()
        {
            using (Board board = Board.OverTcp())
            {
                MSBControl_REM msb = new MSBControl_REM("127.0.0.1", board.Port);
                Terminal.Terminal terminal = new Terminal.Terminal(msb);
                using (Form form = Gui.Show(terminal))
                {
                    TextBox input = Gui.Find<TextBox>(terminal, "debugSendBox");
                    RichTextBox output = Gui.Find<RichTextBox>(terminal, "debugTextBox");
                    // Enter sends the line and empties the box.
                    Gui.Enter(input, "one");
                    board.WaitFor("one");
                    Assert.True(Board.Until(() => output.Text.Contains("[one] OK")));
                    Assert.Equal("", input.Text);
                    Gui.Enter(input, "two");

                    // Trace after "one" then "two": Up gives two, two more Ups stop at the oldest,
                    // one. Down gives two, and Down past the newest gives an empty box.
                    Gui.Key(input, Keys.Up);
                    Assert.Equal("two", input.Text);
                    Gui.Key(input, Keys.Up);
                    Gui.Key(input, Keys.Up);
                    Assert.Equal("one", input.Text);
                    Gui.Key(input, Keys.Down);
                    Assert.Equal("two", input.Text);
                    Gui.Key(input, Keys.Down);
                    Assert.Equal("", input.Text);

                    Gui.Key(input, Keys.Up);
                    Gui.Key(input, Keys.Up);
                    // Escape empties the box and resets the place in the history, so the next Up
                    // starts again from the newest, "two".
                    Gui.Key(input, Keys.Escape);
                    Assert.Equal("", input.Text);
                    Gui.Key(input, Keys.Up);
                    Assert.Equal("two", input.Text);

                    // The test waits for the reply to two before Clear, so that reply cannot
                    // arrive after the box has been emptied.
                    Assert.True(Board.Until(() => output.Text.Contains("[two] OK")));
                    Gui.Find<Button>(terminal, "debugClear").PerformClick();
                    Assert.Equal("", output.Text);
                }
                msb.Close();
            }
        }

        /// <summary>J1 and J2: the same colours in the Terminal and in the SplittedTerminal's left box.</summary>
        [Theory]
        [InlineData("debugTextBox")]
        [InlineData("terminal1Box")]
        public void DeviceLinesAreColouredByTheirStart(string box)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            MSBControl_REM msb = new MSBControl_REM("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Control terminal = box == "debugTextBox" ? (Control)new Terminal.Terminal(msb) : new SplittedTerminal.SplittedTerminal(msb);
            using (Form form = Gui.Show(terminal))
            using (TcpClient device = listener.AcceptTcpClient())
            {
                StreamWriter writer = new StreamWriter(device.GetStream());
                // A bare "<" is shown as "< " and an empty line stays empty. The "< " prefix is
                // red, then a leading "$" is blue, "!" is orange and anything else is red. Lines
                // without the prefix are green.
                writer.Write("< $acked\n< !unknown\n< xfailed\n\n<\nplain\n");
                writer.Flush();
                RichTextBox output = Gui.Find<RichTextBox>(terminal, box);
                Assert.True(Board.Until(() => output.Text.Contains("plain")));

                Assert.Equal("< $acked\n< !unknown\n< xfailed\n\n< \nplain\n", output.Text);
                // ColourOf selects the first "< ", which is at the start of the first line.
                Assert.Equal(Color.Red, Gui.ColourOf(output, "< "));
                Assert.Equal(Color.Blue, Gui.ColourOf(output, "$acked"));
                Assert.Equal(Color.Orange, Gui.ColourOf(output, "!unknown"));
                Assert.Equal(Color.Red, Gui.ColourOf(output, "xfailed"));
                Assert.Equal(Color.Green, Gui.ColourOf(output, "plain"));
            }
            msb.Close();
            listener.Stop();
        }
    }
}
