/*
 * Drives the SplittedTerminal plug-in's two terminals. The left terminal sends through the device
 * control it was created with. The right terminal discovers serial ports from the registry and
 * goes back to Discover when none of them connects.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanraDex;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J2 and J3: the SplittedTerminal plug-in's two terminals.
    /// </summary>
    public class SplittedTerminalTests
    {
        [Fact]
        public void LeftTerminalSendsToTheHostsDeviceAndShowsItsReply()
        {
            using (Board board = Board.OverTcp())
            {
                MSBControl_REM msb = new MSBControl_REM("127.0.0.1", board.Port);
                SplittedTerminal.SplittedTerminal plugIn = new SplittedTerminal.SplittedTerminal(msb);
                using (Form form = Gui.Show(plugIn))
                {
                    TextBox input = Gui.Find<TextBox>(plugIn, "input1Box");
                    RichTextBox output = Gui.Find<RichTextBox>(plugIn, "terminal1Box");

                    // Pressing Enter sends the line. The board logs it, its reply shows in
                    // terminal1Box, and Up recalls the line just sent.
                    Gui.Enter(input, "abc 1");
                    board.WaitFor("abc 1");
                    Assert.True(Board.Until(() => output.Text.Contains("[abc] OK")));
                    Gui.Key(input, Keys.Up);
                    Assert.Equal("abc 1", input.Text);
                }
                msb.Close();
            }
        }

        /// <summary>
        /// The ports come from HKLM\HARDWARE\DEVICEMAP\SERIALCOMM, kept by Mono under a temporary
        /// MONO_REGISTRY_PATH (F6); no board answers on them.
        /// </summary>
        [Fact]
        public void AdditionalTerminalDiscoversPortsAndFallsBackWhenNoneConnects()
        {
            // Each run uses a new temporary directory, so the two ports written here are the only
            // ones found. The directory is deleted at the end.
            string registry = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            using (RegistryKey ports = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DEVICEMAP\SERIALCOMM"))
            {
                ports.SetValue(@"\Device\Serial0", "/dev/ttyNONE0");
                ports.SetValue(@"\Device\Serial1", "/dev/ttyNONE1");
            }
            using (Board board = Board.OverTcp())
            {
                MSBControl_REM msb = new MSBControl_REM("127.0.0.1", board.Port);
                SplittedTerminal.SplittedTerminal plugIn = new SplittedTerminal.SplittedTerminal(msb);
                using (Form form = Gui.Show(plugIn))
                {
                    Button button = Gui.Find<Button>(plugIn, "connectBut2");
                    ComboBox ports = Gui.Find<ComboBox>(plugIn, "chooseCOM");
                    TextBox input = Gui.Find<TextBox>(plugIn, "input2Box");

                    // With no serial port connected, neither Enter nor Escape clears input2Box,
                    // unlike the Terminal, where Escape empties the box.
                    Gui.Enter(input, "abc 1");
                    Assert.Equal("abc 1", input.Text);
                    Gui.Key(input, Keys.Escape);
                    Assert.Equal("abc 1", input.Text);

                    // The first click fills the list and selects the second port found, and the
                    // button changes to Connect. The names are sorted before comparing because
                    // discovery order is not fixed.
                    button.PerformClick();
                    string[] found = ports.Items.Cast<string>().ToArray();
                    Assert.Equal(new[] { "/dev/ttyNONE0", "/dev/ttyNONE1" }, found.OrderBy(port => port));
                    Assert.Equal(found[1], ports.SelectedItem);
                    Assert.Equal("      Connect", button.Text);

                    // The second click tries to connect. When no port connects, the button returns
                    // to Discover, the list is enabled again, and typed text still stays.
                    button.PerformClick();
                    Assert.Equal("      Discover", button.Text);
                    Assert.True(ports.Enabled);
                    Gui.Enter(input, "abc 2");
                    Assert.Equal("abc 2", input.Text);
                }
                msb.Close();
            }
            Directory.Delete(registry, true);
        }
    }
}
