namespace System.Windows.Forms
{
    public static class MessageBoxManager
    {
        /// <summary>
        /// Shows the message box on the thread of the first open form when called from another
        /// thread, owned by that form; otherwise shows it here.
        /// </summary>
        public static DialogResult Show_InvokeRequired(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (owner != null && owner.InvokeRequired)
            {
                return (DialogResult)owner.Invoke((Func<DialogResult>)(() => MessageBox.Show(owner, text, caption, buttons, icon, defaultButton)));
            }
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}
