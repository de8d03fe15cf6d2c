using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rain.Data;
using RainClassroom;
using RainClassroom.Lesson;

namespace Rain
{
    /// <summary>
    /// The post viewer's video playback, the unread mark of the post button, and the word cloud.
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        #region 投稿

        private void PostBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            ShowPostList(true, false);
        }

        private void SetPostUnreads(bool unread)
        {
            PostBtn.dot.Visibility = unread ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The video starts from the beginning, paused, under its thumbnail.
        /// </summary>
        private void SetMediaReady()
        {
            postVideoTimer.Stop();
            postME.Position = TimeSpan.Zero;
            timelineSlider.Value = 0;
            curPosLabel.Content = "00:00";
            videoThumb.Visibility = Visibility.Visible;
        }

        private void MediaPause()
        {
            postME.Pause();
            mediaPlaying = false;
            postVideoTimer.Stop();
            SwitchVideoTool("toolvideopause", "toolvideoplay");
        }

        /// <summary>
        /// Plays from the start again once the video has ended.
        /// </summary>
        private void PlayPauseSwitch()
        {
            if (mediaPlaying)
            {
                MediaPause();
                Media_MouseMove(null, null);
                return;
            }
            if (!videoGrid.Children.Contains(postME))
            {
                videoGrid.Children.Insert(0, postME);
            }
            if (postME.NaturalDuration.HasTimeSpan)
            {
                timelineSlider.Maximum = postME.NaturalDuration.TimeSpan.TotalSeconds;
                if (postME.Position >= postME.NaturalDuration.TimeSpan)
                {
                    postME.Position = TimeSpan.Zero;
                }
            }
            postME.Play();
            mediaPlaying = true;
            videoThumb.Visibility = Visibility.Collapsed;
            MCGrid.Visibility = Visibility.Collapsed;
            postVideoTimer.Start();
            SwitchVideoTool("toolvideoplay", "toolvideopause");
        }

        /// <summary>
        /// Shows the play mark over a paused video once it has loaded.
        /// </summary>
        private void Media_MouseMove(object sender, MouseEventArgs e)
        {
            if (!mediaPlaying && !PVM.ShowLoading)
            {
                MCimage.Source = ImageUtils.BitmapToImageSource(RainClassroom.Properties.Resources.play);
                MCGrid.Visibility = Visibility.Visible;
            }
        }

        private void SwitchVideoTool(string from, string to)
        {
            int i = postToolItems.IndexOf(pictextDic[from]);
            if (i >= 0)
            {
                postToolItems[i] = pictextDic[to];
                postToolList.SelectedIndex = i;
            }
        }

        #endregion

        #region 词云

        /// <summary>
        /// Shows the word cloud of the danmu ("danmu") or the posts ("post") and tells the server,
        /// with msgid or, for -1, a new one. A cloud already sent stays sent while its word count is
        /// the same.
        /// </summary>
        public void ShowWordCloud(string cat, int msgid)
        {
            HideUIExcept(wordleGrid);
            CurList = null;
            WVM.ClearValue();
            CWVM.ClearValue();
            WVM.WordleType = cat;
            wordlecanvas.Children.Clear();
            wordleGrid.Visibility = Visibility.Visible;
            Globals.ThisAddIn.NTWinActivate(true);
            ShowCenterLoading(TimeSpan.FromSeconds(5));
            RainLesson lesson = Globals.ThisAddIn.ActiveLesson;
            new Thread(() =>
            {
                List<IWord> words = cat == "post" ? lesson.PM.GetPostWordle() : cat == "danmu" ? lesson.DM.GetDanmuWordle() : new List<IWord>();
                Dispatcher.Invoke(new Action(() =>
                {
                    if (!wordleSent || words.Count != wordCount)
                    {
                        wordleSent = false;
                        wordleSendBtn.IsEnabled = true;
                    }
                    wordCount = words.Count;
                    wordlecanvas.SetData(words);
                }));
            }) { IsBackground = true }.Start();
            Globals.ThisAddIn.RainMessager.Send(new { action = "showwordcloud", lessonid = lesson.ID, cat, msgid = msgid == -1 ? RainProtocol.NewMsgID() : msgid });
        }

        private void DanmuWordCloud_Click(object sender, RoutedEventArgs e)
        {
            ShowWordCloud("danmu", -1);
        }

        private void PostWordCloud_Click(object sender, RoutedEventArgs e)
        {
            ShowWordCloud("post", -1);
        }

        private void SendWordCloud_Click(object sender, RoutedEventArgs e)
        {
            Globals.ThisAddIn.RainMessager.Send(new { action = "sendwordcloud", lessonid = Globals.ThisAddIn.ActiveLesson.ID, cat = WVM.WordleType });
            wordleSent = true;
            wordleSendBtn.IsEnabled = false;
        }

        /// <summary>
        /// Back from the word cloud to the whole list it was opened from.
        /// </summary>
        private void WordleBack_Click(object sender, RoutedEventArgs e)
        {
            if (WVM.WordleType == "post")
            {
                ShowPostList();
            }
            else
            {
                ShowDanmuList();
            }
        }

        private void ClearWordleSendStatus()
        {
            wordleSent = false;
            wordCount = 0;
            wordleSendBtn.IsEnabled = true;
        }

        #endregion
    }
}
