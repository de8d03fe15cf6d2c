using System.Windows;
using System.Windows.Controls;
using RainClassroom;

namespace RainWindows
{
    /// <summary>
    /// The page over a shared screen: it keeps the screen free and starts the lesson pad.
    /// </summary>
    public partial class SharedView : UserControl
    {
        public SharedView()
        {
            InitializeComponent();
            SetLange();
        }

        public void Init(double width, double height)
        {
            Width = width;
            Height = height;
        }

        internal void SetLange()
        {
            startBtn.Content = RainData.Properties.Resources.String_RAINPAD_START;
        }

        private void startBtn_Click(object sender, RoutedEventArgs e)
        {
            Globals.ThisAddIn.StartRainLesson();
        }
    }
}
