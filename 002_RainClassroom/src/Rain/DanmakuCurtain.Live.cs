/*
 * Runs the overlay's live broadcast through a lazily created manager (_liveManager) and mirrors
 * its state on the toolbox, the magic box and the add-in. Manager events are moved onto the UI
 * thread and flow into OnLiveStatusChanged and SwitchLiveStatus. These share liveON, liveMute,
 * livePreparing and livePreviousStatus with the click handlers. liveON is only set true once the
 * manager exists and reports Living, so handlers that check liveON first can use
 * _liveManager.Value without creating a new manager.
 */
using System;
using System.Windows;
using Rain.Data;
using Rain.Definations;
using RainClassroom;
using RainClassroom.DialogWindows;
using RainClassroom.Live;

namespace Rain
{
    /// <summary>
    /// The Kwai live broadcast of the overlay: its toolbox buttons, the manager's status shown on
    /// the magic box, and errors.
    /// </summary>
    public partial class DanmakuCurtain
    {
        /// <summary>
        /// Starts (video) or ends the live broadcast from another thread, e.g. for the Lordera
        /// device.
        /// </summary>
        public void LiveBroadcastAsync(bool onLive)
        {
            // Queued on the UI thread, so liveON and livePreparing are read there and the calling
            // thread is not blocked.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A start request while a broadcast is running or still being prepared is dropped,
                // so repeated calls never start a second one; an end request always goes through.
                if (!onLive) ShutdownLive();
                else if (!liveON && !livePreparing) StartLive(LiveType.Video);
            }));
        }

        /// <summary>
        /// Creates the manager and wires its events; each handler queues its UI work on the
        /// dispatcher, so overlay state is only touched on the UI thread.
        /// </summary>
        private KwaiLiveManager GetManager()
        {
            var manager = new KwaiLiveManager(fenrelin.live.agent.FenrelinAgent.Start);
            manager.StatusChanged += status => Dispatcher.BeginInvoke(new Action(() => OnLiveStatusChanged(status)));
            manager.MutedChanged += muted => Dispatcher.BeginInvoke(new Action(() =>
            {
                SwitchLiveStatus(muted, false);
                // muted true reports MuteOn with Mute, false reports Normal with NotMute.
                RainClassroom.Globals.ThisAddIn.LiveStatusMsg(muted ? App.LiveStatusCode.MuteOn : App.LiveStatusCode.Normal, muted ? App.VoiceCode.Mute : App.VoiceCode.NotMute);
            }));
            manager.ErrorOccurred += (error, ex) =>
            {
                // Logged at once on the raising thread; only the window waits for the dispatcher.
                RainClassroom.Globals.ThisAddIn.log($"Live error {error}: {ex}", LogLevel.ERROR);
                Dispatcher.BeginInvoke(new Action(() => ShowLiveError(error, ex)));
            };
            return manager;
        }

        private void OnLiveStatusChanged(LiveStatus status)
        {
            RainClassroom.Globals.ThisAddIn.log($"Live status {livePreviousStatus} -> {status}", LogLevel.INFO);
            // Only Living and None end the preparing phase and refresh the overlay; any other
            // status is just remembered for the next log line.
            if (status == LiveStatus.Living || status == LiveStatus.None)
            {
                livePreparing = false;
                SwitchLiveStatus(_liveManager.Value.AllMuted, status == LiveStatus.None);
                // liveMute is read after SwitchLiveStatus has set it, so this order matters:
                // Living with AllMuted true gives Normal with Mute, None gives NoLive with
                // NotMute.
                RainClassroom.Globals.ThisAddIn.LiveStatusMsg(status == LiveStatus.Living ? App.LiveStatusCode.Normal : App.LiveStatusCode.NoLive,
                    liveMute ? App.VoiceCode.Mute : App.VoiceCode.NotMute);
            }
            livePreviousStatus = status;
        }

        private void ShowLiveError(ErrorType error, Exception ex)
        {
            HideToastMessage();
            // Only a LiveClientException passes its message to the window; any other error shows
            // without one.
            var wnd = new LiveErrorWindow(error, ex is LiveClientException ? ex.Message : null);
            wnd.Closed += (s, e) =>
            {
                // Clears the field only if it still holds this window, so closing an older window
                // cannot drop a newer one.
                if (_lastLiveErrorWin == wnd) _lastLiveErrorWin = null;
            };
            // At most one error window stays open; the old one's Closed handler nulls the field
            // before the new window is stored.
            _lastLiveErrorWin?.Close();
            _lastLiveErrorWin = wnd;
            wnd.Show();
        }

        /// <summary>
        /// Shows the live state: while living the start button gives way to the live settings
        /// button, the end button shows, meetings cannot start and the magic box carries the live
        /// (or muted) mark.
        /// </summary>
        private void SwitchLiveStatus(bool mute, bool end)
        {
            // IsValueCreated keeps this check from creating a manager just to read its status; end
            // forces off whatever the status says.
            bool on = !end && _liveManager.IsValueCreated && _liveManager.Value.Status == LiveStatus.Living;
            liveMute = on && mute;
            // Buttons and marks change only on a transition; SetLange runs on every call.
            if (on != liveON)
            {
                liveON = on;
                BeginInteractBtn.Disable = on;
                // Swaps one button for the other at the same place, e.g. BeginLiveBtn at index 3
                // is replaced by LiveSetBtn at index 3; if it is not in the list, nothing moves.
                int index = btList.IndexOf(on ? BeginLiveBtn : LiveSetBtn);
                if (index >= 0)
                {
                    btList.RemoveAt(index);
                    btList.Insert(index, on ? LiveSetBtn : BeginLiveBtn);
                }
                endliveBtn.Content = RainData.Properties.Resources.turnofflive;
                endliveBtn.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
                MCBVM.IconImage = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.bonlive);
                MCBVM.ShowContent = on;
                AppBVM.RedOn = on;
            }
            SetLange();
        }

        private void ShowKSLoading(string tip)
        {
            TaVM.BackImage = ImageUtils.BitmapToImageSource(RainData.Properties.Resources.live_loading_ks);
            ShowToastMessage(tip, null);
        }

        private void EnableStartLive(bool enable)
        {
            // The three start buttons are enabled together; their click handlers check Disable
            // themselves.
            BeginLiveBtn.Disable = !enable;
            LiveBtn.Disable = !enable;
            VideoLiveBtn.Disable = !enable;
        }

        /// <summary>
        /// Closes the external-link live dialogs; the link's own encoder is the teacher's.
        /// </summary>
        private void EndExternalLinkLive()
        {
            // Each form is nulled after closing so a later call does not close it again.
            _ExternalLinkForm?.Close();
            _ExternalLinkForm = null;
            _ExternalLinkSettingForm?.Close();
            _ExternalLinkSettingForm = null;
            SwitchLiveStatus(false, true);
        }

        private void BeginLiveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clicks still arrive while disabled, so the flag is checked here.
            if (BeginLiveBtn.Disable) return;
            MCBVM.BoxOpen = false;
            startLiveList.ItemsSource = new[] { LiveBtn, VideoLiveBtn };
            SLVM.StartLiveOpen = true;
        }

        private void LiveSetBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            liveSetList.ItemsSource = new[] { MuteBtn, MinLiveBtn, SwitchBtn, SettingBtn, NotifyBtn, EndLiveBtn };
            LSVM.LiveSetOpen = true;
        }

        private void LiveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (LiveBtn.Disable) return;
            // The same button ends a broadcast that is already running.
            if (liveON) ShutdownLive();
            else StartLive(LiveType.Audio);
        }

        private void VideoLiveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (VideoLiveBtn.Disable) return;
            if (liveON) ShutdownLive();
            else StartLive(LiveType.Video);
        }

        private void EndLiveBtn_Click(object sender, RoutedEventArgs e)
        {
            ShutdownLive();
        }

        private void LiveMuteBtn_Click(object sender, RoutedEventArgs e)
        {
            LSVM.LiveSetOpen = false;
            if (liveON) Mute();
        }

        /// <summary>
        /// Opens or closes the agent's small preview window.
        /// </summary>
        private void MinLiveBtn_Click(object sender, RoutedEventArgs e)
        {
            LSVM.LiveSetOpen = false;
            if (liveON) _liveManager.Value.SwitchPreview();
        }

        /// <summary>
        /// Switching the source and the other live settings are done in the agent's window.
        /// </summary>
        private void SwitchBtn_Click(object sender, RoutedEventArgs e)
        {
            SettingBtn_Click(sender, e);
        }

        private void SettingBtn_Click(object sender, RoutedEventArgs e)
        {
            LSVM.LiveSetOpen = false;
            if (liveON) _liveManager.Value.ShowSettings();
        }

        /// <summary>
        /// Tells the class that the live broadcast is on.
        /// </summary>
        private void NotifyBtn_Click(object sender, RoutedEventArgs e)
        {
            LSVM.LiveSetOpen = false;
            // Outside a broadcast nothing opens; otherwise the previous notice is closed so only
            // one is shown.
            if (!liveON) return;
            _lastLiveNotifyForm?.Close();
            _lastLiveNotifyForm = new NotifyForm();
            _lastLiveNotifyForm.Show();
        }
    }
}
