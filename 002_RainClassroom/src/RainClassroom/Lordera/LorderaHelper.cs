/*
 * Shows an image full-screen on a monitor placed to the left of the primary one, using a single
 * ExpansionWnd held in a static field. ShowExpWnd creates the window when needed, swaps in the new
 * image and shows the window if hidden; a null image or no suitable monitor hides it instead.
 * Creating, showing, hiding and closing the window, and reading its visibility, go through
 * Globals.ThisAddIn.Dispatcher, because a WPF window may only be used on the thread that created
 * it. CloseExpWnd closes the window and clears the field, while HideExpWnd keeps it for reuse.
 */
using Rain;
using Rain.Conf;
using System;
using System.Linq;
using System.Windows.Media;

namespace RainClassroom.Lordera
{
    public class LorderaHelper
    {
        private static ExpansionWnd expWnd;
        /// <summary>
        /// True only with at least two screens, one of which contains the virtual-screen point
        /// (-150, 50). Because the primary screen's top-left is (0, 0), that point lies on a
        /// monitor extending left of the primary. Any exception yields false.
        /// </summary>
        public static bool CanShowExpansionWindow
        {
            get
            {
                bool res = false;
                try
                {
                    var screens = System.Windows.Forms.Screen.AllScreens;
                    if(screens != null && screens.Length >= 2)
                    {
                        for(int i = 0; i< screens.Length; i++)
                        {
                            if(screens[i] != null)
                            {
                                if(screens[i].Bounds.Contains(
                                    -150,
                                    50
                                ))
                                {
                                    res = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch
                { }
                return res;
            }
        }
        /// <summary>
        /// Closes the window on the dispatcher and clears the field so the next ShowExpWnd builds a
        /// new one; does nothing when no window exists.
        /// </summary>
        public static void CloseExpWnd()
        {
            try
            {
                if(expWnd != null)
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(
                       () =>
                       {
                           try
                           {
                               expWnd.Close();
                               expWnd = null;
                           }
                           catch
                           { }
                       }
                       ));
                }
            }
            catch
            {}
        }
        /// <summary>
        /// Does nothing unless FuncStatus.IsLorderaSupported is set. Exceptions are swallowed at
        /// each level, leaving the window in whatever state it had reached.
        /// </summary>
        public static void ShowExpWnd(ImageSource imgSrc)
        {
            if (FuncStatus.IsLorderaSupported)
            {
                try
                {
                    if (imgSrc != null && CanShowExpansionWindow)
                    {
                        if (expWnd == null)
                        {
                            Globals.ThisAddIn.Dispatcher.Invoke(new Action(
                               () =>
                               {
                                   try
                                   {
                                       expWnd = new ExpansionWnd();
                                       // A window the user closes cannot be shown again, so the
                                       // next image makes a new one.
                                       expWnd.Closed += (s, e) => expWnd = null;
                                       PlaceOnExpansionScreen(expWnd);
                                   }
                                   catch
                                   { }
                               }
                               ));
                        }
                        expWnd.SetExpImage(imgSrc);
                        // Show is called only when hidden, so repeated calls just swap the image.
                        // The visibility is read on the dispatcher, which owns the window.
                        if (Globals.ThisAddIn.Dispatcher.Invoke(() => expWnd.Visibility) != System.Windows.Visibility.Visible)
                        {
                            Globals.ThisAddIn.Dispatcher.Invoke(new Action(
                               () =>
                               {
                                   try
                                   {
                                       expWnd.Show();
                                   }
                                   catch
                                   { }
                               }
                               ));
                        }
                    }
                    else
                    {
                        LorderaHelper.HideExpWnd();
                    }
                }
                catch
                {}
            }
        }

        /// <summary>
        /// Puts the window on the screen left of the primary (the one covering (-150, 50)), where
        /// Window_Loaded maximizes it; WPF places windows in device-independent units.
        /// </summary>
        private static void PlaceOnExpansionScreen(System.Windows.Window wnd)
        {
            // ShowExpWnd reaches this only after CanShowExpansionWindow has found a screen
            // covering this point; without one, First throws.
            var area = System.Windows.Forms.Screen.AllScreens.First(s => s.Bounds.Contains(-150, 50)).WorkingArea;
            double scale;
            using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                // Screen bounds are in pixels and WPF sizes are in 1/96-inch units. At 144 DPI the
                // scale is 1.5, so a working area starting at x = -1920 puts Left at -1280.
                scale = g.DpiX / 96.0;
            }
            // Manual start location makes WPF use Left and Top as set below instead of choosing
            // its own position.
            wnd.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            wnd.Left = area.Left / scale;
            wnd.Top = area.Top / scale;
            wnd.Width = area.Width / scale;
            wnd.Height = area.Height / scale;
        }

        /// <summary>
        /// Hides without closing, so a later ShowExpWnd reuses the window and only calls Show.
        /// Nothing happens when no window exists or it is already hidden.
        /// </summary>
        public static void HideExpWnd()
        {
            if (expWnd != null)
            {
                if (Globals.ThisAddIn.Dispatcher.Invoke(() => expWnd.Visibility) == System.Windows.Visibility.Visible)
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(
                       () =>
                       {
                           try
                           {
                               expWnd.Hide();
                           }
                           catch
                           { }
                       }
                       ));
                }
            }
        }
    }
}
