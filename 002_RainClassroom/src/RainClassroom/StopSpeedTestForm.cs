/*
 * Meant to be shown modally. OK calls PerformanceEvaluatorHelper.StopSpeedTest, which aborts the
 * upload in flight, and then sets DialogResult to OK, which closes a modal dialog. Cancel and
 * Escape return Cancel and leave the test running.
 */
using System.Drawing;
using System.Windows.Forms;
using RainForms;

namespace RainClassroom
{
    /// <summary>
    /// Confirms stopping the running network speed test; OK stops it, Cancel keeps it running.
    /// </summary>
    public class StopSpeedTestForm : ShadowForm
    {
        public StopSpeedTestForm()
        {
            Reset();
            SkinMobile = true;
            ShowInTaskbar = false;
            BackColor = Color.White;
            ClientSize = new Size(360, 160);
            var ok = new Button { Text = RainData.Properties.Resources.String_GENERAL_OK, Dock = DockStyle.Right, Width = 120 };
            var cancel = new Button { Text = RainData.Properties.Resources.btntextcancel, DialogResult = DialogResult.Cancel, Dock = DockStyle.Left, Width = 120 };
            ok.Click += (s, e) =>
            {
                PerformanceEvaluatorHelper.StopSpeedTest();
                // Set after StopSpeedTest, so the abort has already been requested when ShowDialog
                // returns to the caller.
                DialogResult = DialogResult.OK;
            };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(new Label { Text = RainData.Properties.Resources.String_LIVE_STOPSPEEDTEST_TEXT, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Padding = new Padding(16) });
            Controls.Add(buttons);
            CancelButton = cancel;
        }
    }
}
