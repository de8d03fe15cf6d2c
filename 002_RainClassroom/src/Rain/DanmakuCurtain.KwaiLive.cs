/*
 * Runs the curtain's live-broadcast lifecycle: starting a broadcast of a given type, toggling
 * mute, and stopping both the managed stream and an external-link session. StartLive closes the
 * other panels, shows a loading toast and disables the start control while the live manager
 * prepares. It then re-enables the control and hides the toast, both after a normal preparation
 * and after a permission refusal. ShutdownLive and EndKwaiLive apply the same guard, so the lazily
 * created live manager is touched only once it exists and reports a status other than None.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RainClassroom;
using RainClassroom.DialogWindows;
using RainClassroom.Live;
using RainClassroom.MsgForms;

namespace Rain
{
  /// <summary>
  /// DanmakuCurtain.xaml 的交互逻辑
  /// </summary>
  public partial class DanmakuCurtain : UserControl, IWin
  {
    private enum HitType
    {
      None = 0,

      Body = 1,

      UL = 2,

      UR = 3,

      LR = 4,

      LL = 5,

      L = 6,

      R = 7,

      T = 8,

      B = 9
    }

    private async void StartLive(RainClassroom.Live.LiveType type)
    {
      // A start is ignored while the auto-broadcast thread is still running; a null or finished
      // thread lets it proceed.
      if (_AutoBroadcastThread == null || !_AutoBroadcastThread.IsAlive)
      {
        SWndActive = false;
        MCBVM.BoxOpen = false;
        SLVM.StartLiveOpen = false;
        AppBVM.AppBtnVisible = true;
        livePreparing = true;

        ShowKSLoading(RainData.Properties.Resources.livetipsettingon);

        EnableStartLive(false);

        // When a broadcast is already on, preparation is skipped, but the control is still
        // re-enabled and the toast hidden below.
        if (!liveON)
        {
          try
          {
            await _liveManager.Value.PrepareLive(type);
          }
          catch (LiveClientNoPermissionException ex2)
          {
            // A permission refusal resets the live status without muting or ending, and the
            // message window is awaited before the control is re-enabled.
            HideToastMessage();
            SwitchLiveStatus(mute: false, end: false);
            await RainClassroom.MsgForms.LiveNoPermissionWindow.Show(ex2.Message);
          }
        }

        EnableStartLive(true);
        HideToastMessage();
      }
    }

    private async void ShutdownLive()
    {
      MCBVM.BoxOpen = false;
      LSVM.LiveSetOpen = false;
      AppBVM.AppBtnVisible = true;

      // IsValueCreated is checked first so that reading Value here never creates the manager just
      // to shut it down.
      if (_liveManager != null &&
          _liveManager.IsValueCreated &&
          _liveManager.Value != null &&
          _liveManager.Value.Status != LiveStatus.None)
      {
        await EndKwaiLive();
      }

      // The external-link session is ended independently of the managed stream, so both can be
      // stopped in one call.
      if (_ExternalLinkForm != null)
      {
        EndExternalLinkLive();
      }
    }

    private async void Mute()
    {
      // The toast names the state being switched to: when everything is muted now, the un-mute
      // message is shown and the switch passes false.
      if (_liveManager.Value.AllMuted)
      {
        ShowToastMessage(RainData.Properties.Resources.livetipmuteoff, TimeSpan.FromSeconds(5.0));
      }
      else
      {
        ShowToastMessage(RainData.Properties.Resources.livetipmuteon, TimeSpan.FromSeconds(5.0));
      }

      await _liveManager.Value.SwitchMuted(!_liveManager.Value.AllMuted);
    }

    private async Task EndKwaiLive()
    {
      if (_liveManager != null &&
          _liveManager.IsValueCreated &&
          _liveManager.Value != null &&
          _liveManager.Value.Status != LiveStatus.None)
      {
        await _liveManager.Value.StopPush();
      }
    }
  }
}
