using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rain
{
    /// <summary>
    /// Problem results on the overlay: the answer switch and last refresh of the column chart, the
    /// pie chart's zoom and the group choice for a short-answer problem.
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        /// <summary>
        /// Switches the answer on the chart and tells the server, as ShowColumnChart does.
        /// </summary>
        private void ShowAnswer_Click(object sender, RoutedEventArgs e)
        {
            if (ProblemSlide != null && ProblemSlide.Problem != null && ProblemSlide.Problem.RM != null)
            {
                ShowColumnChart(true, ProblemSlide.Problem.ProblemID.Value, !ProblemSlide.Problem.RM.ShowAnswer);
            }
        }

        /// <summary>
        /// Sends the remark on screen to the class; the server tells the other screens in the same
        /// shape, which SetRemarkSend handles.
        /// </summary>
        private void SendProblemRemark_Click(object sender, RoutedEventArgs e)
        {
            var app = RainClassroom.Globals.ThisAddIn;
            if (ProblemSlide == null || ProblemSlide.Problem == null || app.ActivePres == null) return;
            int pres = app.ActivePres.PresentationID.Value, sid = ProblemSlide.SlideID.Value, prob = ProblemSlide.Problem.ProblemID.Value;
            app.RainMessager.Send(new { action = "setremarksend", lessonid = app.ActiveLesson.ID, pres = pres, sid = sid, prob = prob });
            SetExplainSend(pres, sid, prob);
        }

        /// <summary>
        /// Fetches the results once more, off the UI thread, and draws them while the chart still
        /// shows the same problem. The 3 s refresh is not started again.
        /// </summary>
        private void SyncColumnDatas()
        {
            RainClassroom.Problem.RainProblem problem = ProblemSlide.Problem;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    problem.RM.GetProblemResult(problem.ProblemID.Value, problem.Type);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (columnChartGrid.Visibility == Visibility.Visible && ProblemSlide != null && ProblemSlide.Problem == problem)
                        {
                            if (problem.RM.RetOK)
                            {
                                colChartLoading.Visibility = Visibility.Collapsed;
                            }
                            colChart.CompareColumn = problem.RM.CompareCol;
                            colChart.ShowData(problem.RM.Collection, problem.RM.Sumary);
                        }
                    }));
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Puts the pie chart's column view back to full size with no offset, as
        /// ClearColumnScaleStatus does for the column chart.
        /// </summary>
        private void ClearPieZoomData()
        {
            PCVM.ZoomScale = 1;
            PCVM.TranslateX = 0;
            PCVM.TranslateY = 0;
            PCVM.Zoomed = false;

            colpieChart.BtnPanelVisible = false;
            colpieChart.Cursor = Cursors.Arrow;
            colpieChart.TipVisible = false;
        }

        /// <summary>
        /// A click on the selected group acts as Enter does.
        /// </summary>
        private void GroupItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool? tag = ((Grid)sender).Tag as bool?;
            if (tag == true && groupList.SelectedItem != null)
            {
                GroupOptionClick();
            }
        }

        /// <summary>
        /// The chosen grouping becomes the entry in front of the time limits, and the time limits
        /// are shown again.
        /// </summary>
        private void GroupOptionClick()
        {
            GroupInfo group = groupList.SelectedItem as GroupInfo;
            curProbOption = new ProblemOptions("", "", TimeScale.UNDEFINE, null, false)
            {
                GroupID = group.ID,
                GroupName = group.Name,
                GroupCount = group.GroupCount,
                ShowGroup = true
            };
            SetTimerOption(true);
            ShowTimerList();
        }
    }
}
