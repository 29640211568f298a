using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Shows a plug-in in a window and works its controls the way a user's keys and clicks do.
    /// </summary>
    public static class Gui
    {
        public static Form Show(Control plugIn)
        {
            Form form = new Form();
            form.ClientSize = plugIn.Size;
            form.Controls.Add(plugIn);
            form.Show();
            return form;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>Types the text into the box and presses Enter.</summary>
        public static void Enter(TextBox box, string text)
        {
            box.Text = text;
            Raise(box, "OnKeyPress", new KeyPressEventArgs('\r'));
        }

        public static void Key(TextBox box, Keys key)
        {
            Raise(box, "OnKeyDown", new KeyEventArgs(key));
        }

        /// <summary>The colour of the first place the text is shown in the box.</summary>
        public static Color ColourOf(RichTextBox box, string text)
        {
            box.Select(box.Text.IndexOf(text), text.Length);
            return box.SelectionColor;
        }

        private static void Raise(Control control, string handler, object args)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new[] { args });
        }
    }
}
