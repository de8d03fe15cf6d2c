using System.Windows;
using RainClassroom;

namespace Rain
{
    /// <summary>
    /// The danmaku's toolbox button and the switch it opens.
    /// </summary>
    public partial class DanmakuCurtain
    {
        private void DanmuBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            DSVM.DanmuSetOpen = true;
        }

        /// <summary>
        /// As the menu's danmuon/danmuoff: turns the lesson's danmaku over and tells the server.
        /// </summary>
        private void DanmuSwitchBtn_Click(object sender, RoutedEventArgs e)
        {
            bool on = !Globals.ThisAddIn.ActiveLesson.DanmuOn;
            Globals.ThisAddIn.TurnOnDanmu(on, true);
            DanmuSwitch(on);
        }
    }
}
