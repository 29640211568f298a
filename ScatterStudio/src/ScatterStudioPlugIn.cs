/*
 * Base user control that subscribes to an IMSBControl's Receive event when one is supplied. It
 * routes each received line to OnReceiveInGuiThread, using Invoke to move onto the control's
 * thread when needed. Subclasses override OnReceiveInGuiThread and OnGotFocus, and
 * TabPage_GotFocus forwards to OnGotFocus. Dispose removes the event subscription.
 */
namespace ScatterStudio
{
    using LanraDex;
    using System;
    using System.Windows.Forms;

    [ScatterStudioDoNotLoadPlugIn]
    public class ScatterStudioPlugIn : System.Windows.Forms.UserControl
    {
        protected IMSBControl msb;
        private delegate void OnReceiveCallback(IMSBControl msb, string line);

        /// <summary>
        /// The parameterless form leaves msb null, so no event is hooked and Dispose has nothing to
        /// unsubscribe.
        /// </summary>
        public ScatterStudioPlugIn()
        {
        }

        public ScatterStudioPlugIn(IMSBControl msbControl)
        {
            msb = msbControl;
            msb.Receive += MSB_Receive;
        }

        private void MSB_Receive(object sender, MSBControlLineArgs args)
        {
            OnReceive(sender as IMSBControl, args.line);
        }

        public void TabPage_GotFocus(object sender, EventArgs e)
        {
            OnGotFocus(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (msb != null)
            {
                msb.Receive -= MSB_Receive;
            }
            base.Dispose(disposing);
        }

        protected virtual void OnReceiveInGuiThread(IMSBControl msb, string line)
        {
        }

        protected virtual void OnReceive(IMSBControl msb, string line)
        {
            if (InvokeRequired)
            {
                OnReceiveCallback d = OnReceiveInGuiThread;
                // Invoke is synchronous, so the receiving thread waits until the GUI thread has
                // handled the line.
                Invoke(d, new object[] { msb, line } );
            } else
            {
                OnReceiveInGuiThread(msb, line);
            }
        }

        protected virtual void OnGotFocus(object sender, EventArgs e)
        {
        }
    }
}
