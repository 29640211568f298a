/*
 * Tests the start path and the rules for choosing plug-ins. Program.OpenDevice and
 * Program.PlugInTypes feed a real ScatterStudioForm against the board over TCP. Main is run
 * against a port with nothing listening, to check its exit code and its error text. Nested plug-in
 * classes with different attribute sets are passed to the form directly as types, to check which
 * of them become tabs and which get a menu item.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanraDex;
using ScatterStudio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J6 and J5: the start and the rules by which it loads plug-ins.
    /// </summary>
    public class HostTests
    {
        [Fact]
        public void StartShowsThePlugInsBesideTheProgramAndClosesTheDevice()
        {
            using (Board board = Board.OverTcp())
            {
                IMSBControl msb = Program.OpenDevice("127.0.0.1:" + board.Port);
                Assert.True(msb.isConnected());
                string directory = Path.GetDirectoryName(typeof(Program).Assembly.Location);
                ScatterStudioForm form = new ScatterStudioForm(msb, Program.PlugInTypes(directory));
                form.Show();
                TabControl tabs = form.Controls.OfType<TabControl>().Single();
                // The directory is the one that holds the ScatterStudio assembly, so whatever
                // plug-in assemblies lie there get loaded. Directory.GetFiles gives no fixed
                // order, so the tab names are sorted before they are compared.
                Assert.Equal(new[] { "SplittedTerminal", "Terminal" }, tabs.TabPages.Cast<TabPage>().Select(tab => tab.Text).OrderBy(text => text));

                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(tab => tab.Text == "SplittedTerminal");
                // Selecting the tab raises SelectedIndexChanged, which calls TabPage_GotFocus on
                // that plug-in. Focus is polled because Until pumps messages while it waits.
                Assert.True(Board.Until(() => Gui.Find<TextBox>(form, "input1Box").Focused));

                // The plug-in is taken before Close, because FormClosed disposes every plug-in and
                // then closes the device control.
                Control plugIn = tabs.TabPages[0].Controls[0];
                form.Close();
                Assert.True(plugIn.IsDisposed);
                Assert.True(Board.Until(() => !msb.isConnected()));
            }
        }

        [Fact]
        public void AFailedConnectionExitsNonZeroWithItsMessage()
        {
            // FreePort stops its listener before returning, so nothing accepts the connection. The
            // text after the last colon parses as a number, so OpenDevice picks MSBControl_REM.
            string address = "127.0.0.1:" + Board.FreePort();
            StringWriter error = new StringWriter();
            TextWriter standardError = Console.Error;
            // The error writer is restored in finally, so a failing assertion cannot leave later
            // tests writing into this StringWriter.
            Console.SetError(error);
            try
            {
                Assert.NotEqual(0, Program.Main(new[] { address }));
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Contains("could not connect to " + address, error.ToString());
        }

        /// <summary>
        /// Has no attributes, so IsPlugIn accepts it through the empty-list rule, and its tab is
        /// named by type.Name.
        /// </summary>
        private class PlugIn : ScatterStudioPlugIn
        {
            public PlugIn(IMSBControl msb) : base(msb)
            {
            }
        }

        /// <summary>
        /// Names only another application, so IsPlugIn finds no match and rejects it.
        /// </summary>
        [ScatterStudioPlugInName("Other")]
        [ScatterLoadForApplication("OtherApplication")]
        private class ForOtherApplication : PlugIn
        {
            public ForOtherApplication(IMSBControl msb) : base(msb)
            {
            }
        }

        [ScatterStudioPlugInName("All")]
        [ScatterLoadForApplication("*")]
        private class ForAll : PlugIn
        {
            public ForAll(IMSBControl msb) : base(msb)
            {
            }
        }

        /// <summary>
        /// One matching ScatterLoadForApplication is enough, and its ScatterAddMenu gives the
        /// form's only menu item.
        /// </summary>
        [ScatterStudioPlugInName("Host")]
        [ScatterLoadForApplication("OtherApplication")]
        [ScatterLoadForApplication(ScatterStudioForm.ApplicationName)]
        [ScatterAddMenu("Show Host")]
        private class ForHost : PlugIn
        {
            public ForHost(IMSBControl msb) : base(msb)
            {
            }
        }

        /// <summary>
        /// The marker is on this class itself, so the check with inherit false excludes it.
        /// </summary>
        [ScatterStudioPlugInName("Hidden")]
        [ScatterStudioDoNotLoadPlugIn]
        private class Hidden : PlugIn
        {
            public Hidden(IMSBControl msb) : base(msb)
            {
            }
        }

        [Fact]
        public void PlugInAttributesDecideWhatIsLoadedAndWhatGetsAMenu()
        {
            using (Board board = Board.OverTcp())
            {
                MSBControl_REM msb = new MSBControl_REM("127.0.0.1", board.Port);
                // ScatterStudioPlugIn and string both fail IsSubclassOf, because a type is not a
                // subclass of itself.
                Type[] types = { typeof(ScatterStudioPlugIn), typeof(PlugIn), typeof(ForOtherApplication), typeof(ForAll), typeof(ForHost), typeof(Hidden), typeof(string) };
                using (ScatterStudioForm form = new ScatterStudioForm(msb, types))
                {
                    TabControl tabs = form.Controls.OfType<TabControl>().Single();
                    // The tabs follow the order of the array, since the constructor adds them in
                    // enumeration order.
                    Assert.Equal(new[] { "PlugIn", "All", "Host" }, tabs.TabPages.Cast<TabPage>().Select(tab => tab.Text));

                    ToolStripItem menu = form.MainMenuStrip.Items.Cast<ToolStripItem>().Single();
                    Assert.Equal("Show Host", menu.Text);
                    // PerformClick runs the menu item's delegate, which selects the Host tab.
                    menu.PerformClick();
                    Assert.Equal("Host", tabs.SelectedTab.Text);
                }
            }
        }
    }
}
