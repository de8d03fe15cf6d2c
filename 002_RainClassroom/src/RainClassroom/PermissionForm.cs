/*
 * The caller sets the message with SetText before each show. The label fills the form above a
 * single OK button, which only hides the form.
 */
using System.Drawing;
using System.Windows.Forms;
using RainForms;

namespace RainClassroom
{
    /// <summary>
    /// Shows the server's no-permission message for a live broadcast; closing only hides it, so
    /// the live dialogs can show it again.
    /// </summary>
    public class PermissionForm : ShadowForm
    {
        private readonly Label _text = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Padding = new Padding(16) };

        public PermissionForm()
        {
            Reset();
            SkinMobile = true;
            ShowInTaskbar = false;
            BackColor = Color.White;
            ClientSize = new Size(360, 160);
            Text = RainData.Properties.Resources.String_GENERAL_PROMPT;
            var ok = new Button { Dock = DockStyle.Bottom, Height = 36, Text = RainData.Properties.Resources.String_GENERAL_OK };
            ok.Click += (s, e) => Hide();
            Controls.Add(_text);
            Controls.Add(ok);
        }

        public void SetText(string text)
        {
            _text.Text = text;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user is cancelled. Closes for other reasons, such as application
            // exit or Windows shutdown, still go through and dispose the form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
