/*
 * A Windows Forms plug-in control with two side-by-side terminals. The left one sends typed lines
 * through the host's msb and shows the lines the host passes to OnReceiveInGuiThread. The right
 * one talks to a device on a chosen COM port through an MSBControl_USB held in addy, and receives
 * through addy_Receive and addyReceive. connectBut2 steps through Discover, Connect and
 * Disconnect, using its Text as the state. Discovered ports come from HKLM SERIALCOMM, and a
 * successfully connected port is written to HKCU. Each input box keeps its own command history,
 * walked with Up, Down and Escape.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using Microsoft.Win32;


using ScatterStudio;
using LanraDex;

namespace SplittedTerminal
{
	/// <summary>
	/// This class implements a terminal plug-in that has a second terminal for
	/// communication with a device on a selectable COM port.
	/// </summary>
	[ScatterStudioPlugInName("SplittedTerminal")]
	public class SplittedTerminal : ScatterStudioPlugIn
	{
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label connectionLabel;
		private System.Windows.Forms.Button clearBut1;
		private System.Windows.Forms.Button clearBut2;
		private System.Windows.Forms.Button connectBut2;
		public System.Windows.Forms.TextBox input1Box;

		private RichTextBox terminal1Box;
		private RichTextBox terminal2Box;
		private TextBox input2Box;
		private ComboBox chooseCOM;

		/// <summary>
		/// Each entered line is appended here; indexT1/indexT2 range from 0 to Count, where Count
		/// means past the newest entry, with an empty box.
		/// </summary>
		private ArrayList input_historyT1 = new ArrayList();
		private ArrayList input_historyT2 = new ArrayList();

		/// <summary>
		/// Connection for the right-hand terminal; it is null while not connected, and the input2
		/// handlers do nothing then.
		/// </summary>
		private IMSBControl addy;

		private System.Windows.Forms.ImageList imageList1;

		private ToolTip toolTip;

		private int indexT1;
		private int indexT2;
		private System.Windows.Forms.GroupBox MSBBox;
		private System.Windows.Forms.GroupBox additionalBox;

		public SplittedTerminal(IMSBControl msb) 
			: base(msb)
		{
			InitializeComponent();
			this.toolTip = new ToolTip();
			setToolTips();
			this.components = new System.ComponentModel.Container();
			this.components.Add(this);
		}

		private void setToolTips() {
			this.toolTip.SetToolTip(this.chooseCOM, "Select COM Port");
			this.toolTip.SetToolTip(this.clearBut1, "Clear MSB's Terminal");
			this.toolTip.SetToolTip(this.clearBut2, "Clear additional Terminal");
			this.toolTip.SetToolTip(this.connectBut2, "Discover COM Ports");
		}

		/// <summary>
		/// addy is closed whatever the value of disposing, and exceptions from Close are swallowed
		/// so that base.Dispose still runs.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			try {
				if (this.addy != null)
					this.addy.Close();
			}
			catch (Exception) {
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Image list indices 0 to 3 (clear, connect, disconnect, discover) are the ImageIndex
		/// values connectBut2_Click switches between.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplittedTerminal));
			this.clearBut1 = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.input1Box = new System.Windows.Forms.TextBox();
			this.terminal1Box = new System.Windows.Forms.RichTextBox();
			this.connectionLabel = new System.Windows.Forms.Label();
			this.terminal2Box = new System.Windows.Forms.RichTextBox();
			this.input2Box = new System.Windows.Forms.TextBox();
			this.clearBut2 = new System.Windows.Forms.Button();
			this.chooseCOM = new System.Windows.Forms.ComboBox();
			this.connectBut2 = new System.Windows.Forms.Button();
			this.MSBBox = new System.Windows.Forms.GroupBox();
			this.additionalBox = new System.Windows.Forms.GroupBox();
			this.MSBBox.SuspendLayout();
			this.additionalBox.SuspendLayout();
			this.SuspendLayout();
			//
			// clearBut1
			// 
			this.clearBut1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.clearBut1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.clearBut1.ImageIndex = 0;
			this.clearBut1.ImageList = this.imageList1;
			this.clearBut1.Location = new System.Drawing.Point(272, 338);
			this.clearBut1.Name = "clearBut1";
			this.clearBut1.Size = new System.Drawing.Size(90, 25);
			this.clearBut1.TabIndex = 1;
			this.clearBut1.Text = "      Clear";
			this.clearBut1.UseVisualStyleBackColor = true;
			this.clearBut1.Click += new System.EventHandler(this.clearBut1_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(240)))));
			this.imageList1.Images.SetKeyName(0, "clear.bmp");
			this.imageList1.Images.SetKeyName(1, "connect.bmp");
			this.imageList1.Images.SetKeyName(2, "disconnect.bmp");
			this.imageList1.Images.SetKeyName(3, "discover.bmp");
			// 
			// input1Box
			// 
			this.input1Box.AcceptsReturn = true;
			this.input1Box.AcceptsTab = true;
			this.input1Box.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.input1Box.Location = new System.Drawing.Point(8, 340);
			this.input1Box.Name = "input1Box";
			this.input1Box.Size = new System.Drawing.Size(258, 20);
			this.input1Box.TabIndex = 0;
			this.input1Box.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.input1Box_KeyPress);
			this.input1Box.KeyDown += new System.Windows.Forms.KeyEventHandler(this.input1Box_KeyDown);
			// 
			// terminal1Box
			// 
			this.terminal1Box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.terminal1Box.BackColor = System.Drawing.SystemColors.Window;
			this.terminal1Box.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.terminal1Box.ForeColor = System.Drawing.SystemColors.WindowText;
			this.terminal1Box.HideSelection = false;
			this.terminal1Box.Location = new System.Drawing.Point(8, 24);
			this.terminal1Box.Name = "terminal1Box";
			this.terminal1Box.ReadOnly = true;
			this.terminal1Box.Size = new System.Drawing.Size(354, 304);
			this.terminal1Box.TabIndex = 2;
			this.terminal1Box.Text = "";
			this.terminal1Box.WordWrap = false;
			this.terminal1Box.TextChanged += new System.EventHandler(this.terminal1Box_TextChanged);
			// 
			// connectionLabel
			// 
			this.connectionLabel.Location = new System.Drawing.Point(0, 0);
			this.connectionLabel.Name = "connectionLabel";
			this.connectionLabel.Size = new System.Drawing.Size(100, 23);
			this.connectionLabel.TabIndex = 0;
			// 
			// terminal2Box
			// 
			this.terminal2Box.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.terminal2Box.BackColor = System.Drawing.SystemColors.Window;
			this.terminal2Box.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.terminal2Box.ForeColor = System.Drawing.SystemColors.WindowText;
			this.terminal2Box.HideSelection = false;
			this.terminal2Box.Location = new System.Drawing.Point(8, 56);
			this.terminal2Box.Name = "terminal2Box";
			this.terminal2Box.ReadOnly = true;
			this.terminal2Box.Size = new System.Drawing.Size(354, 272);
			this.terminal2Box.TabIndex = 3;
			this.terminal2Box.Text = "";
			this.terminal2Box.WordWrap = false;
			this.terminal2Box.TextChanged += new System.EventHandler(this.terminal2Box_TextChanged);
			// 
			// input2Box
			//
			this.input2Box.AcceptsReturn = true;
			this.input2Box.AcceptsTab = true;
			this.input2Box.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.input2Box.Location = new System.Drawing.Point(8, 340);
			this.input2Box.Name = "input2Box";
			this.input2Box.Size = new System.Drawing.Size(258, 20);
			this.input2Box.TabIndex = 4;
			this.input2Box.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.input2Box_KeyPress);
			this.input2Box.KeyDown += new System.Windows.Forms.KeyEventHandler(this.input2Box_KeyDown);
			//
			// clearBut2
			//
			this.clearBut2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.clearBut2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.clearBut2.ImageIndex = 0;
			this.clearBut2.ImageList = this.imageList1;
			this.clearBut2.Location = new System.Drawing.Point(272, 338);
			this.clearBut2.Name = "clearBut2";
			this.clearBut2.Size = new System.Drawing.Size(90, 25);
			this.clearBut2.TabIndex = 5;
			this.clearBut2.Text = "      Clear";
			this.clearBut2.UseVisualStyleBackColor = true;
			this.clearBut2.Click += new System.EventHandler(this.clearBut2_Click);
			// 
			// chooseCOM
			// 
			this.chooseCOM.Location = new System.Drawing.Point(8, 24);
			this.chooseCOM.Name = "chooseCOM";
			this.chooseCOM.Size = new System.Drawing.Size(258, 21);
			this.chooseCOM.TabIndex = 8;
			// 
			// connectBut2
			// 
			this.connectBut2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.connectBut2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.connectBut2.ImageIndex = 3;
			this.connectBut2.ImageList = this.imageList1;
			this.connectBut2.Location = new System.Drawing.Point(272, 22);
			this.connectBut2.Name = "connectBut2";
			this.connectBut2.Size = new System.Drawing.Size(90, 25);
			this.connectBut2.TabIndex = 9;
			this.connectBut2.Text = "      Discover";
			this.connectBut2.UseVisualStyleBackColor = true;
			this.connectBut2.Click += new System.EventHandler(this.connectBut2_Click);
			// 
			// MSBBox
			// 
			this.MSBBox.Controls.Add(this.terminal1Box);
			this.MSBBox.Controls.Add(this.input1Box);
			this.MSBBox.Controls.Add(this.clearBut1);
			this.MSBBox.Location = new System.Drawing.Point(8, 8);
			this.MSBBox.Name = "MSBBox";
			this.MSBBox.Size = new System.Drawing.Size(370, 368);
			this.MSBBox.TabIndex = 10;
			this.MSBBox.TabStop = false;
			this.MSBBox.Text = "MSB\'s Terminal";
			// 
			// additionalBox
			// 
			this.additionalBox.Controls.Add(this.chooseCOM);
			this.additionalBox.Controls.Add(this.connectBut2);
			this.additionalBox.Controls.Add(this.terminal2Box);
			this.additionalBox.Controls.Add(this.input2Box);
			this.additionalBox.Controls.Add(this.clearBut2);
			this.additionalBox.Location = new System.Drawing.Point(392, 8);
			this.additionalBox.Name = "additionalBox";
			this.additionalBox.Size = new System.Drawing.Size(370, 368);
			this.additionalBox.TabIndex = 11;
			this.additionalBox.TabStop = false;
			this.additionalBox.Text = "Additional Terminal";
			// 
			// SplittedTerminal
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.additionalBox);
			this.Controls.Add(this.MSBBox);
			this.Name = "SplittedTerminal";
			this.Size = new System.Drawing.Size(768, 384);
			this.MSBBox.ResumeLayout(false);
			this.MSBBox.PerformLayout();
			this.additionalBox.ResumeLayout(false);
			this.additionalBox.PerformLayout();
			this.ResumeLayout(false);
		}
		#region MyRegion

		private void clearBut1_Click(object sender, System.EventArgs e) {
			this.terminal1Box.Clear();
		}

		private void clearBut2_Click(object sender, System.EventArgs e) {
			this.terminal2Box.Clear();
		}

		/// <summary>
		/// The line is added to history before Send, so it is recorded even if sending throws; the
		/// box is cleared either way, and Handled stops the carriage return from being processed
		/// further.
		/// </summary>
		private void input1Box_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			if(e.KeyChar == '\r') {
				try {
					input_historyT1.Add(input1Box.Text);
					indexT1 = input_historyT1.Count;
					this.msb.Send(input1Box.Text);
				}
				catch (Exception) {
				}
				input1Box.Clear();
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Example with history ["a","b"] and indexT1 2 after sending: Up shows "b", Up shows "a",
		/// and further Ups stay at index 0; Down then shows "b", and Down again reaches 2 and
		/// clears the box.
		/// </summary>
		private void input1Box_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if(e.KeyCode == Keys.Up) {
				if(input_historyT1.Count < 1) return;
				if(indexT1 > 0) indexT1--;
				input1Box.Text = input_historyT1[indexT1].ToString();
				e.Handled = true;
			}
			else if(e.KeyCode == Keys.Down) {
				if(input_historyT1.Count < 1) return;
				if(indexT1 < input_historyT1.Count) indexT1++;
				if(indexT1 < input_historyT1.Count) {
					input1Box.Text = input_historyT1[indexT1].ToString();
					// Puts the caret after the recalled text; the Up branch does not do this.
					input1Box.SelectionStart = input1Box.Text.Length;
				}
				else
					input1Box.Clear();
				e.Handled = true;
			}
			else if(e.KeyCode == Keys.Escape) {
				input1Box.Clear();
				indexT1 = input_historyT1.Count;
				e.Handled = true;
			}
		}

		/// <summary>
		/// With no device connected, Enter is not handled and the typed text stays in the box.
		/// </summary>
		private void input2Box_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
			if (this.addy != null && e.KeyChar == '\r') {
				try {
					input_historyT2.Add(input2Box.Text);
					indexT2 = input_historyT2.Count;
					this.addy.Send(input2Box.Text);
				}
				catch (Exception) {
				}
				input2Box.Clear();
				e.Handled = true;
			}
		}

		private void input2Box_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (this.addy != null) {
				if (e.KeyCode == Keys.Up) {
					if (input_historyT2.Count < 1) return;
					if (indexT2 > 0) indexT2--;
					input2Box.Text = input_historyT2[indexT2].ToString();
					e.Handled = true;
				}
				else if (e.KeyCode == Keys.Down) {
					if (input_historyT2.Count < 1) return;
					if (indexT2 < input_historyT2.Count) indexT2++;
					if (indexT2 < input_historyT2.Count) {
						input2Box.Text = input_historyT2[indexT2].ToString();
						input2Box.SelectionStart = input2Box.Text.Length;
					}
					else
						input2Box.Clear();
					e.Handled = true;
				}
				else if (e.KeyCode == Keys.Escape) {
					input2Box.Clear();
					indexT2 = input_historyT2.Count;
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// SelectionColor is set before each AppendText; the TextChanged handler keeps the caret at
		/// the end, so the colour applies to the text appended next.
		/// </summary>
		protected override void OnReceiveInGuiThread(LanraDex.IMSBControl msb, string line) {
			lock (this.terminal1Box) {
				// An empty line is shown as a message sent by the MSB.
				if (line.Length > 0 && line[0] == '<') {
					// This is a echo of a message sent to the MSB
					terminal1Box.SelectionColor = System.Drawing.Color.Red;
					terminal1Box.AppendText("< ");
					// line[2] is the first character after the "< " prefix: '$' gives blue, '!'
					// gives orange, and anything else keeps red.
					if (line.Length > 2 && line[2] == '$') {
						// MSB acknowledged something that we sent
						terminal1Box.SelectionColor = System.Drawing.Color.Blue;
					}
					else if (line.Length > 2 && line[2] == '!') {
						// MSB does not know what we sent
						terminal1Box.SelectionColor = System.Drawing.Color.Orange;
					}
					// Skips the first two characters: the "<" marker and the character after it.
					// The "< " prefix is re-added above in red, and the rest takes the colour
					// chosen here, e.g. "< $OK" shows "< " in red and "$OK" in blue; a lone "<"
					// shows as "< ".
					terminal1Box.AppendText(line.Substring(Math.Min(2, line.Length)) + "\n");
				}
				else {
					// This is a message sent by the MSB
					terminal1Box.SelectionColor = System.Drawing.Color.Green;
					terminal1Box.AppendText(line + "\n");
				}
			}
		}

		/// <summary>
		/// Called from addy's Receive event, which may arrive on another thread; Invoke re-enters
		/// this method on the UI thread, which then takes the else branch, and the caller waits
		/// until the text is appended.
		/// </summary>
		private void addyReceive(string line) {
			
			// InvokeRequired required compares the thread ID of the calling thread with the thread ID of the creating thread
			if(base.InvokeRequired) {
				SetaddyReceiveCallback d = new SetaddyReceiveCallback(addyReceive);
				base.Invoke(d, new object[] { line });
			}
			else {
				lock (this.terminal2Box) {
					if (line[0] == '<') {
						// This is a echo of a message sent to the device
						terminal2Box.SelectionColor = System.Drawing.Color.Red;
						terminal2Box.AppendText("< ");
						if (line.Length > 2 && line[2] == '$') {
							// Device acknowledged something that we sent
							terminal2Box.SelectionColor = System.Drawing.Color.Blue;
						}
						else if (line.Length > 2 && line[2] == '!') {
							// Device does not know what we sent
							terminal2Box.SelectionColor = System.Drawing.Color.Orange;
						}
						// Strips the two-character "< " prefix that was re-added in red above.
						terminal2Box.AppendText(line.Substring(2, line.Length - 2) + "\n");
					}
					else {
						// This is a message sent by the device
						terminal2Box.SelectionColor = System.Drawing.Color.Green;
						terminal2Box.AppendText(line + "\n");
					}
				}
			}
		}

		/// <summary>
		/// Subscribed only after a successful connect in connectBut2_Click.
		/// </summary>
		private void addy_Receive(object sender, MSBControlLineArgs args) {
			addyReceive(args.line);
		}

		private delegate void SetaddyReceiveCallback(string line);

		/// <summary>
		/// Moves the caret to the end and scrolls, so new output stays visible and later colour
		/// changes apply at the end.
		/// </summary>
		private void terminal1Box_TextChanged(object sender, System.EventArgs e) {
			this.terminal1Box.Select(this.terminal1Box.Text.Length, 0);
			this.terminal1Box.ScrollToCaret();
		}

		private void terminal2Box_TextChanged(object sender, System.EventArgs e) {
			this.terminal2Box.Select(this.terminal2Box.Text.Length, 0);
			this.terminal2Box.ScrollToCaret();
		}

		/// <summary>
		/// Focus given to the plug-in is passed to the left-hand input box.
		/// </summary>
		protected override void OnGotFocus(object sender, System.EventArgs e) {
			this.input1Box.Focus();
		}

		#endregion

		// Opens or creates the registry key that stores the last used port
		private Microsoft.Win32.RegistryKey getMyRegistryKey() {
			
			// Opens the key writable; if it is missing, it is created under Software and reopened
			// writable. The caller closes the returned key.
			Microsoft.Win32.RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"Software\ScatterFlasher", true);

			if (subKey == null) {
				Microsoft.Win32.RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("Software", true);
				softwareKey.CreateSubKey("ScatterFlasher").Close();
				softwareKey.Close();
				subKey = Registry.CurrentUser.OpenSubKey(@"Software\ScatterFlasher", true);
			}

			return subKey;
		}

		// writes the used port to the registry
		private void writePortToRegistry(string port)   {
			
			Microsoft.Win32.RegistryKey subKey = getMyRegistryKey();

			subKey.SetValue ("Port",port);
			subKey.Close();
		}

		/// <summary>
		/// SERIALCOMM maps device names to port names; each value not yet listed, by name or by
		/// value, is added and selected, so the last one added ends up selected. If the key is
		/// missing, the list stays empty.
		/// </summary>
		private void initializeComPorts() {                 
			this.chooseCOM.Items.Clear();
			Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");
			if (rk!=null) {
				foreach (string valueName in rk.GetValueNames())  {
					bool isNotInList = true;
					foreach (string item in chooseCOM.Items) {
						string value = (string)rk.GetValue(valueName);
						if (valueName.Equals(item) || value.Equals(item)) {
							isNotInList = false;
						}
					}

					if (isNotInList) {
						this.chooseCOM.Items.Add(rk.GetValue(valueName));
						this.chooseCOM.SelectedItem = rk.GetValue(valueName);
					}
				}
				rk.Close();
			}
		}

		private void connectBut2_Click(object sender, System.EventArgs e) {
			// States are the exact button texts, leading spaces included, as set here and in
			// InitializeComponent; the button is disabled while each step runs.
			if(this.connectBut2.Text.Equals("      Discover")) {
				this.connectBut2.Enabled = false;
				this.initializeComPorts();
				this.connectBut2.Text = "      Connect";
				this.connectBut2.ImageIndex = 1;
				this.toolTip.SetToolTip(this.connectBut2, "Connect to Device");
				this.connectBut2.Enabled = true;
			}
			else if (this.connectBut2.Text.Equals("      Connect")) {
				this.connectBut2.Enabled = false;
				if (this.chooseCOM.Text == null) {
					this.handleCommPortException();
				}
				try {
					// Uses the combo text, which may be a listed port or one typed by the user.
					this.addy = new MSBControl_USB(this.chooseCOM.Text);
					if (this.addy.isConnected()) {
						// The port connected to is saved, whether chosen from the list or typed.
						this.writePortToRegistry(this.chooseCOM.Text);
						this.chooseCOM.Enabled = false;
						// Incoming device lines are routed to the right-hand terminal only once
						// the connection is confirmed.
						this.addy.Receive += new MSBControlLineHandler(this.addy_Receive);
						this.connectBut2.Text = "      Disconnect";
						this.toolTip.SetToolTip(this.connectBut2, "Disconnect from Device");
						this.connectBut2.ImageIndex = 2;
						this.connectBut2.Enabled = true;
					}
					else {
						// A failed connect returns to Discover, so the ports have to be discovered
						// again before retrying.
						this.connectBut2.Text = "      Discover";
						this.toolTip.SetToolTip(this.connectBut2, "Discover COM Ports");
						this.connectBut2.ImageIndex = 3;
						this.addy.Close();
						this.addy = null;
						this.handleCommPortException();
					}
				}
				catch (Exception) {
					// Reached if the constructor or isConnected throws; any partial connection is
					// closed and the button reset as in the failed case.
					if (this.addy != null)
						this.addy.Close();
					this.addy = null;
					this.connectBut2.Text = "      Discover";
					this.toolTip.SetToolTip(this.connectBut2, "Discover COM Ports");
					this.connectBut2.ImageIndex = 3;
					this.handleCommPortException();
				}
			}
			else if(this.connectBut2.Text.Equals("      Disconnect")) {
				// addy is cleared even if Close throws, and the device terminal is emptied so that
				// a new session starts blank.
				this.connectBut2.Enabled = false;
				this.chooseCOM.Enabled = true;
				try {
					this.addy.Close();
				}
				catch (Exception) {
				}
				this.addy = null;
				this.terminal2Box.Clear();

				this.connectBut2.Text = "      Discover";
				this.toolTip.SetToolTip(this.connectBut2, "Discover COM Ports");
				this.connectBut2.ImageIndex = 3;
				this.connectBut2.Enabled = true;
			}
			
		}

		/// <summary>
		/// Only re-enables the button; callers have already reset its text, image and tooltip.
		/// </summary>
		private void handleCommPortException() {
			this.connectBut2.Enabled = true;
		}
	};
}
