using System.Windows.Controls;

namespace Rain
{
    public delegate void WordleWordEventHandler(string word);
    public delegate void WordleEventHandler();

    /// <summary>
    /// The word cloud of the overlay (declared here for the overlay's events; its drawing comes with the word cloud).
    /// </summary>
    public class WordleCanvas : Canvas
    {
        public event WordleWordEventHandler OnMouseOver;
        public event WordleWordEventHandler OnLeftBtnClick;
        public event WordleEventHandler OnMouseLeaveItem;
        public event WordleEventHandler OnDataComplete;
    }
}
