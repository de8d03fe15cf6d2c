using System.Drawing;
using System.Windows.Forms;
using RainForms;

namespace RainClassroom
{
    /// <summary>
    /// Asks for the address of an external live stream; OK confirms a non-empty address.
    /// </summary>
    public class ExternalLinkForm : ShadowForm
    {
        private readonly TextBox _link = new TextBox { Dock = DockStyle.Top };

        public string LinkAddress => _link.Text.Trim();

        public ExternalLinkForm()
        {
            Reset();
            SkinMobile = true;
            ShowInTaskbar = false;
            BackColor = Color.White;
            Padding = new Padding(16);
            ClientSize = new Size(420, 150);
            var ok = new Button { Text = RainData.Properties.Resources.String_GENERAL_OK, Dock = DockStyle.Right, Width = 100 };
            var cancel = new Button { Text = RainData.Properties.Resources.btntextcancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Left, Width = 100 };
            ok.Click += (s, e) =>
            {
                if (LinkAddress.Length > 0) DialogResult = DialogResult.OK;
            };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(_link);
            Controls.Add(new Label { Text = RainData.Properties.Resources.String_LIVE_EXTERNALLINK_TEXT, Dock = DockStyle.Top, Height = 40 });
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
