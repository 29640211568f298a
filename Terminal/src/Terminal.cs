/*
 * A plug-in control that works as a line terminal: lines typed in the input box go out through
 * msb.Send, and lines received come back through OnReceiveInGuiThread into a read-only, coloured
 * log. Each sent line is kept in input_history, and index moves through that list when Up, Down or
 * Escape is pressed. Every change to the log moves the caret to its end and scrolls there, so the
 * newest output stays in view. Focus given to the control is passed on to the input box.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using LanraDex;
using ScatterStudio;

namespace Terminal
{
    [ScatterStudioPlugInName("Terminal")]
    [ScatterLoadForApplication("*")]

    public class Terminal : ScatterStudioPlugIn
    {
        /// <summary>
        /// History cursor, from 0 to input_history.Count; Count means past the newest entry, where
        /// the input box is blank.
        /// </summary>
        private int index;

        private System.ComponentModel.IContainer components;
        private Label connectionLabel;
        private RichTextBox debugTextBox;
        private TextBox debugSendBox;
        private Button debugClear;
        private System.Windows.Forms.ImageList imageList1;
        private ToolTip toolTip;

        /// <summary>
        /// Every line sent with Enter, oldest first, duplicates and empty lines included.
        /// </summary>
        private ArrayList input_history = new ArrayList();

        public Terminal(IMSBControl msb): base(msb)
        {
            InitializeComponent();
            // Created after InitializeComponent, because setToolTips needs debugClear to exist
            // already.
            toolTip = new ToolTip();
            setToolTips();
        }

        private void setToolTips()
        {
            toolTip.SetToolTip(this.debugClear, "Clear Terminal");
        }

        protected void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Terminal));
            this.debugClear = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.debugSendBox = new System.Windows.Forms.TextBox();
            this.debugTextBox = new System.Windows.Forms.RichTextBox();
            this.connectionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // debugClear
            // 
            this.debugClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.debugClear.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.debugClear.ImageIndex = 0;
            this.debugClear.ImageList = this.imageList1;
            this.debugClear.Location = new System.Drawing.Point(678, 352);
            this.debugClear.Name = "debugClear";
            this.debugClear.Size = new System.Drawing.Size(90, 25);
            this.debugClear.TabIndex = 1;
            this.debugClear.Text = "      Clear";
            this.debugClear.UseVisualStyleBackColor = true;
            this.debugClear.Click += new System.EventHandler(this.debugClear_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(240)))));
            this.imageList1.Images.SetKeyName(0, "clear.bmp");
            // 
            // debugSendBox
            // 
            this.debugSendBox.AcceptsReturn = true;
            this.debugSendBox.AcceptsTab = true;
            this.debugSendBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.debugSendBox.HideSelection = false;
            this.debugSendBox.Location = new System.Drawing.Point(0, 354);
            this.debugSendBox.Name = "debugSendBox";
            this.debugSendBox.Size = new System.Drawing.Size(672, 20);
            this.debugSendBox.TabIndex = 0;
            this.debugSendBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.debugSendBox_KeyPress);
            this.debugSendBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.debugSendBox_KeyDown);
            // 
            // debugTextBox
            // 
            this.debugTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.debugTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.debugTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.debugTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.debugTextBox.HideSelection = false;
            this.debugTextBox.Location = new System.Drawing.Point(0, 0);
            this.debugTextBox.Name = "debugTextBox";
            this.debugTextBox.ReadOnly = true;
            this.debugTextBox.Size = new System.Drawing.Size(768, 346);
            this.debugTextBox.TabIndex = 2;
            this.debugTextBox.Text = "";
            this.debugTextBox.WordWrap = false;
            this.debugTextBox.TextChanged += new System.EventHandler(this.debugTextBox_TextChanged);
            // 
            // connectionLabel
            // 
            this.connectionLabel.Location = new System.Drawing.Point(0, 0);
            this.connectionLabel.Name = "connectionLabel";
            this.connectionLabel.Size = new System.Drawing.Size(100, 23);
            this.connectionLabel.TabIndex = 0;
            // 
            // Terminal
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.debugClear);
            this.Controls.Add(this.debugSendBox);
            this.Controls.Add(this.debugTextBox);
            this.Name = "Terminal";
            this.Size = new System.Drawing.Size(768, 384);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void debugClear_Click(object sender, System.EventArgs e)
        {
            debugTextBox.Clear();
        }

        private void debugSendBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // The line is added to history before Send, so it is kept even if Send throws; the
            // exception is swallowed, and the box is cleared either way.
            if (e.KeyChar == '\r') 
            {
                try
                {
                    input_history.Add(debugSendBox.Text);
                    // Putting the cursor just past the newest entry makes the next Up show that
                    // entry: after three sends index is 3, and Up shows entry 2, the third line.
                    index = input_history.Count;
                    msb.Send(debugSendBox.Text);
                }
                catch
                {
                }
                debugSendBox.Clear();
                e.Handled = true;
            }
        }

        private void debugSendBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up)
            {
                if (input_history.Count == 0)
                {
                    return;
                }

                // Up stops at 0, so pressing it again at the oldest entry keeps showing that
                // entry.
                if (index > 0)
                {
                    index--;
                }

                debugSendBox.Text = input_history[index].ToString();
                e.Handled = true;
                return;
            }
            else
            {
                if (e.KeyCode == Keys.Down)
                {
                    if (input_history.Count == 0)
                    {
                        return;
                    }

                    // Down may step to Count, one past the last entry, which clears the box: with
                    // two entries and index 1, Down makes index 2 and clears.
                    if (index < input_history.Count)
                    {
                        index++;
                    }

                    if (index < input_history.Count)
                    {
                        debugSendBox.Text = input_history[index].ToString();
                        // Puts the caret after the recalled text; the Up branch does not do this.
                        debugSendBox.SelectionStart = debugSendBox.Text.Length;
                    }
                    else
                    {
                        debugSendBox.Clear();
                    }

                    e.Handled = true;
                    return;
                }
                else
                {
                    if (e.KeyCode == Keys.Escape)
                    {
                        // Escape drops the current edit and resets the cursor just as a send does,
                        // so the next Up starts again from the newest entry.
                        debugSendBox.Clear();
                        index = input_history.Count;
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        protected override void OnReceiveInGuiThread(LanraDex.IMSBControl msb, string line)
        {
            // SelectionColor must be set before AppendText for the colour to apply to the appended
            // text, so the lock keeps each set-then-append sequence together against other code
            // that locks the same box.
            lock( debugTextBox )
            {
                // Lines starting with '<' are shown red with the marker, and the rest after two
                // characters is coloured by its third character: '$' blue, '!' orange, otherwise
                // still red. Anything else, an empty line too, is green.
                if (line.Length > 0 && line[0] == '<')
                {
                    debugTextBox.SelectionColor = System.Drawing.Color.Red;
                    debugTextBox.AppendText("< ");
                    if (line.Length > 2 && (line[2] == '$'))
                    {
                        debugTextBox.SelectionColor = System.Drawing.Color.Blue;
                    }
                    else
                    {
                        if (line.Length > 2 && (line[2] == '!'))
                        {
                            debugTextBox.SelectionColor = System.Drawing.Color.Orange;
                        }
                    }
                    // Drops the first two characters, so "<.$x" shows as "< " then "$x"; a lone "<"
                    // shows as "< ".
                    debugTextBox.AppendText(line.Substring(Math.Min(2, line.Length)) + "\n");
                }
                else 
                {
                    debugTextBox.SelectionColor = System.Drawing.Color.Green;
                    debugTextBox.AppendText(line + "\n");
                }
            }
        }

        private void debugTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Collapsing the selection at the end means a colour set next applies where AppendText
            // inserts, not to text the user selected.
            debugTextBox.Select(debugTextBox.Text.Length, 0);
            debugTextBox.ScrollToCaret();
        }

        protected override void OnGotFocus(object sender, System.EventArgs e)
        {
            // Focus on the control is handed to the input box, so typing goes straight into it.
            debugSendBox.Focus();
        }
    }
}
