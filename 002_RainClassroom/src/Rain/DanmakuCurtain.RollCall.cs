/*
 * Handles the roll call button in the toolbox by closing the box, then calling ShowRollCallReady
 * with the current number of participations.
 */
using System.Windows;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The roll call's toolbox button.
    /// </summary>
    public partial class DanmakuCurtain
    {
        private void RandomCallBtn_Click(object sender, RoutedEventArgs e)
        {
            // The box is shut before the next view opens, as PostBtn_Click also does before it
            // shows the post list.
            MCBVM.BoxOpen = false;
            ShowRollCallReady(Globals.ThisAddIn.Participations.Count);
        }
    }
}
