/*
 * Used through ShowDialog: the answer is the returned DialogResult, Yes for the OK button or Enter
 * and No for Cancel or Escape. The form itself does nothing with the answer.
 */
using System.Drawing;
using System.Windows.Forms;
using RainForms;

namespace RainClassroom
{
    /// <summary>
    /// Asks the teacher to allow the camera for a video live; Yes grants it.
    /// </summary>
    public class VideoLivePermissionForm : ShadowForm
    {
        public VideoLivePermissionForm()
        {
            Reset();
            SkinMobile = true;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.White;
            ClientSize = new Size(360, 160);
            // The buttons show the general OK and Cancel texts, but their results are Yes and No,
            // so callers must compare against DialogResult.Yes.
            var yes = new Button { Text = RainData.Properties.Resources.String_GENERAL_OK, DialogResult = DialogResult.Yes, Dock = DockStyle.Right, Width = 120 };
            var no = new Button { Text = RainData.Properties.Resources.btntextcancel, DialogResult = DialogResult.No, Dock = DockStyle.Left, Width = 120 };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            buttons.Controls.Add(yes);
            buttons.Controls.Add(no);
            Controls.Add(new Label { Text = RainData.Properties.Resources.String_LIVE_CAMERAPERMISSION_TEXT, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Padding = new Padding(16) });
            Controls.Add(buttons);
            AcceptButton = yes;
            CancelButton = no;
        }
    }
}
