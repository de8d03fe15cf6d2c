using System.Windows;
using System.Windows.Input;

namespace Rain
{
    /// <summary>
    /// The spotlight: a full-screen window over the slide show that dims all but a circle around
    /// the mouse. Esc or a right click ends it.
    /// </summary>
    public partial class SpotlightShot : Window
    {
        public SpotlightShot()
        {
            InitializeComponent();
        }

        public void ShowSpotlight()
        {
            ScreenCaputre.CoverScreen(this);
            screenRect.Rect = new Rect(0, 0, Width, Height);
            Show();
            Activate();
            light.Center = Mouse.GetPosition(this);
        }

        public void HideSpotlight()
        {
            Hide();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            light.Center = e.GetPosition(this);
        }

        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideSpotlight();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                HideSpotlight();
            }
        }
    }
}
