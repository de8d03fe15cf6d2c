using System;
using System.Windows;

namespace Rain
{
    public class ScreenCaputredEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Lets the teacher cut out part of the screen (declared for the overlay; the capture comes with the tools).
    /// </summary>
    public class ScreenCaputre
    {
        public event EventHandler<ScreenCaputredEventArgs> ScreenCaputred;
        public event EventHandler<EventArgs> ScreenCaputreCancelled;

        public void StartCaputre(int interval, Size? size)
        {
        }
    }
}
