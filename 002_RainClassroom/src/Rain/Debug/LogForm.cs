using System.Windows.Forms;

namespace Rain.Debug
{
    /// <summary>
    /// Debug window that shows the log as it is written.
    /// </summary>
    public class LogForm : Form
    {
        private TextBox logBox = new TextBox { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        public LogForm()
        {
            Text = "RainClassroom Logs";
            Width = 900;
            Height = 500;
            Controls.Add(logBox);
        }

        public void appendLogs(string logs)
        {
            logBox.AppendText(logs);
        }
    }
}
