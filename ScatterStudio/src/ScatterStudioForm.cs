namespace ScatterStudio
{
    using LanraDex;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The host window: one tab per plug-in, each created with the one device control, and a menu
    /// item for each plug-in that asks for one.
    /// </summary>
    public class ScatterStudioForm : Form
    {
        /// <summary>
        /// The application that ScatterLoadForApplication names to load a plug-in here.
        /// </summary>
        public const string ApplicationName = "ScatterStudio";

        private IMSBControl msb;
        private TabControl tabControl = new TabControl();
        private MenuStrip menuStrip = new MenuStrip();
        private List<ScatterStudioPlugIn> plugIns = new List<ScatterStudioPlugIn>();

        public ScatterStudioForm(IMSBControl msbControl, IEnumerable<Type> plugInTypes)
        {
            msb = msbControl;
            tabControl.Dock = DockStyle.Fill;
            tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;
            Controls.Add(tabControl);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            ClientSize = new Size(784, 440);
            Text = ApplicationName;
            foreach (Type type in plugInTypes)
            {
                if (IsPlugIn(type))
                {
                    AddPlugIn(type);
                }
            }
            FormClosed += ScatterStudioForm_FormClosed;
        }

        /// <summary>
        /// A plug-in is a concrete subclass of ScatterStudioPlugIn that does not carry the
        /// do-not-load marker itself (the marker is inherited from the base class) and is not
        /// limited to other applications.
        /// </summary>
        public static bool IsPlugIn(Type type)
        {
            if (type.IsAbstract || !type.IsSubclassOf(typeof(ScatterStudioPlugIn))
                || type.IsDefined(typeof(ScatterStudioDoNotLoadPlugInAttribute), false))
            {
                return false;
            }
            object[] applications = type.GetCustomAttributes(typeof(ScatterLoadForApplicationAttribute), true);
            foreach (ScatterLoadForApplicationAttribute application in applications)
            {
                if (application.ApplicationString == "*" || application.ApplicationString == ApplicationName)
                {
                    return true;
                }
            }
            return applications.Length == 0;
        }

        private void AddPlugIn(Type type)
        {
            ScatterStudioPlugIn plugIn = (ScatterStudioPlugIn)Activator.CreateInstance(type, msb);
            plugIn.Dock = DockStyle.Fill;
            object[] names = type.GetCustomAttributes(typeof(ScatterStudioPlugInNameAttribute), true);
            TabPage tabPage = new TabPage(names.Length > 0 ? ((ScatterStudioPlugInNameAttribute)names[0]).PlugInName : type.Name);
            tabPage.Controls.Add(plugIn);
            tabControl.TabPages.Add(tabPage);
            plugIns.Add(plugIn);
            // A plug-in on a hidden tab has no handle yet, and without one its lines would not be
            // marshalled to the GUI thread.
            IntPtr handle = plugIn.Handle;
            foreach (ScatterAddMenuAttribute menu in type.GetCustomAttributes(typeof(ScatterAddMenuAttribute), true))
            {
                menuStrip.Items.Add(menu.Menu, null, delegate { tabControl.SelectedTab = tabPage; });
            }
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl.SelectedIndex >= 0)
            {
                plugIns[tabControl.SelectedIndex].TabPage_GotFocus(tabControl.SelectedTab, e);
            }
        }

        /// <summary>
        /// The plug-ins let go of the device control before it is closed.
        /// </summary>
        private void ScatterStudioForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            foreach (ScatterStudioPlugIn plugIn in plugIns)
            {
                plugIn.Dispose();
            }
            msb.Close();
        }
    }
}
