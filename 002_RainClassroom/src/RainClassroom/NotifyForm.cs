/*
 * Builds its dialog in code. On OK it posts the active user's credentials, the culture and the
 * lesson ID to the back end's lesson notify endpoint. Success needs both a successful request and
 * a Success flag nested in the JSON reply; only then does it set the application's Notified flag
 * and close. Any other outcome, including an exception while posting or parsing, leaves the form
 * open and shows a retry error, so the user can press OK again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using RainForms;

namespace RainClassroom
{
    /// <summary>
    /// Asks whether to tell the class that the live broadcast is on; OK sends the notice.
    /// </summary>
    public class NotifyForm : ShadowForm
    {
        public NotifyForm()
        {
            Reset();
            SkinMobile = true;
            ShowInTaskbar = false;
            TopMost = true;
            BackColor = Color.White;
            ClientSize = new Size(360, 160);
            var ok = new Button { Text = RainData.Properties.Resources.String_GENERAL_OK, Dock = DockStyle.Right, Width = 120 };
            var cancel = new Button { Text = RainData.Properties.Resources.btntextcancel, Dock = DockStyle.Left, Width = 120 };
            ok.Click += (s, e) => SendNotice();
            cancel.Click += (s, e) => Close();
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(new Label { Text = RainData.Properties.Resources.sendlivenotice, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Padding = new Padding(16) });
            Controls.Add(buttons);
        }

        private void SendNotice()
        {
            try
            {
                var ret = Utils.PostJSON("/api/lesson/live/notify", new
                {
                    UserID = Globals.ThisAddIn.ActiveUser.UserID,
                    Auth = Globals.ThisAddIn.ActiveUser.Auth,
                    Version = "1.6",
                    Language = Rain.ResourcesManager.CurrentUsedCultureName,
                    LessonID = Globals.ThisAddIn.ActiveLesson.ID
                });
                // A reply without the nested Data objects throws NullReferenceException here,
                // which the catch below handles like any other failure.
                if (ret.OK && JsonConvert.DeserializeObject<NotifyRet>(ret.Response).Data.Data.Success)
                {
                    Globals.ThisAddIn.Notified = true;
                    Close();
                    return;
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Send live notice failed. " + ex, Rain.Definations.LogLevel.ERROR);
            }
            // Reached only after a failure or an exception, because success returns before it.
            MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
