/*
 * Holds the texts and visibility flags of a send dialog's confirm, sending, success and failed
 * states, plus a SecondCount counter that StatusClear resets between states.
 */
namespace Rain
{
    public class SendConfirmVM : BaseVM
    {
        /// <summary>
        /// Starts at 2, the same value StatusClear restores, so a fresh instance and a cleared one
        /// begin alike.
        /// </summary>
        private int _secondCount = 2;
        public int SecondCount { get { return _secondCount; } set { Set(ref _secondCount, value); } }
        private bool _successVisible;
        public bool SuccessVisible { get { return _successVisible; } set { Set(ref _successVisible, value); } }
        private bool _failedVisible;
        public bool FailedVisible { get { return _failedVisible; } set { Set(ref _failedVisible, value); } }
        private string _confirmText;
        public string ConfirmText { get { return _confirmText; } set { Set(ref _confirmText, value); } }
        private string _confirmTip;
        public string ConfirmTip { get { return _confirmTip; } set { Set(ref _confirmTip, value); } }
        private bool _confirmVisible;
        public bool ConfirmVisible { get { return _confirmVisible; } set { Set(ref _confirmVisible, value); } }
        private string _sendingText;
        public string SendingText { get { return _sendingText; } set { Set(ref _sendingText, value); } }
        private string _sendingTip;
        public string SendingTip { get { return _sendingTip; } set { Set(ref _sendingTip, value); } }
        private bool _sendingVisible;
        public bool SendingVisible { get { return _sendingVisible; } set { Set(ref _sendingVisible, value); } }

        /// <summary>
        /// Hides every state of the dialog and drops the last question, so the next state starts clean.
        /// </summary>
        public void StatusClear()
        {
            // The chained assignment sets each flag to false through its own setter; SendingText
            // and SendingTip are left as they were, so only the confirm texts are blanked.
            SuccessVisible = FailedVisible = ConfirmVisible = SendingVisible = false;
            ConfirmText = ConfirmTip = "";
            SecondCount = 2;
        }
    }
}
