/*
 * A dialog that picks a microphone, lets the user hear and meter it, sets its volume, and starts
 * or ends a live broadcast by asking the server for a push address and passing it to FFmpeg.Push.
 * Load runs Init, which fills the device list and _DeviceHash, detects Windows XP and reads the
 * current level into the slider; choosing a microphone starts NAudio capture whose buffers feed
 * both a playback queue and the level meter. In normal mode OK calls start_live, waits for the XP
 * fix script, launches the push and starts a one-second timer whose CallBack relaunches the
 * encoder when it is gone; in settings mode OK only relaunches it if the microphone changed.
 * CallBack is synchronized and shares _Muted, _NormalTerminate and _FFMpegProc with SetMute,
 * SetCurrentVolume and CloseLive, which keep it from undoing a deliberate kill. Volume and mute go
 * through the XP mixer or, elsewhere, the endpoint of the selected device.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain;
using Definations = Rain.Definations;
using RainClassroom;
using RainClassroom.Pot;
using RainData;
using RainForms;
using RainUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using InputWaveStreamVolumeControl;

namespace RainClassroom
{
    public class LiveFormNew : ShadowForm
    {
        /// <summary>
        /// Applies a slider value from 0 to 100. On XP it is scaled to the mixer range: 50 gives
        /// 65535 * 50 / 100 = 32767.5, truncated to 32767. Elsewhere it becomes the endpoint
        /// scalar, so 50 gives 0.5. Without a selected microphone that has an entry in _DeviceHash
        /// nothing changes, and any exception is swallowed.
        /// </summary>
        public void SetVolume(float volumeSize)
        {
            try
            {
                if (_IsXP)
                {
                    InputWaveStreamVolumeControl.MixerState.SetVolume((int)(_MaxVolume * volumeSize / 100));
                }
                else
                {
                    // A selected name can lack an entry when there were more DirectShow names than
                    // active capture endpoints, see GetMicrophone.
                    if (string.IsNullOrEmpty(_SelectedMicrophone) || !_DeviceHash.ContainsKey(_SelectedMicrophone))
                    {
                        return;
                    }
                    _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.MasterVolumeLevelScalar = volumeSize / 100;

                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns true when muted. On XP muting means killing this program's ffmpeg processes,
        /// which ends the broadcast until SetCurrentVolume restarts it.
        /// </summary>
        public bool SetMute()
        {
            try
            {
                if (_IsXP)
                {
                    // Set under the watchdog's lock, so the watchdog does not restart the encoder
                    // that muting stops.
                    lock (this)
                    {
                        _Muted = true;
                    }
                    CloseFFmpeg();
                }
                else
                {
                    // Same guard as SetVolume; reports false instead of muting nothing.
                    if (string.IsNullOrEmpty(_SelectedMicrophone) || !_DeviceHash.ContainsKey(_SelectedMicrophone))
                    {
                        return false;
                    }
                    _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.Mute = true;
                }
                return true;
            }
            catch
            {
            }
            // Reached only after an exception, so a failure reads as not muted.
            return false;
        }
        /// <summary>
        /// Settings mode hides the level meter and its labels, since
        /// cbMicrophone_SelectedIndexChanged starts no monitoring capture in that mode.
        /// </summary>
        private void LiveSetting()
        {
            try
            {
                imgVolume.Visible = false;
                volumeBar.Visible = false;
                lblNoDevice.Visible = false;
                lblHelp.Visible = false;
                lblTesting.Visible = false;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Kills every process FFmpeg.GetProcesses returns; a failed kill, for example of a process
        /// that already exited, is ignored, and each handle is disposed either way.
        /// </summary>
        private void CloseFFmpeg()
        {
            var ffmpegs = FFmpeg.GetProcesses();
            foreach (var p in ffmpegs)
            {
                try
                {
                    p.Kill();
                }
                catch { }
                p.Dispose();
            }
        }

        /// <summary>
        /// Relaunches the push with the URL saved by btnOK_Click; before a broadcast has started
        /// _StartLive is empty and nothing happens.
        /// </summary>
        private void StartFFmpeg()
        {
            if (!string.IsNullOrEmpty(_StartLive))
            {
                FFmpeg.Create()
                .WithSource("Directshow")
                .WithDest(_StartLive)
                .Push(_SeletedVideo, _SelectedMicrophone, null);
                // Forgetting the adopted process makes the next CallBack look the new encoder up
                // again instead of checking the old one.
                _FFMpegProc = null;
            }
        }

        /// <summary>
        /// Undoes SetMute. On XP the encoder is started first and _Muted cleared after, so a
        /// CallBack in between still returns early instead of starting a second encoder. Elsewhere
        /// a selection with no entry makes the indexer throw and the catch returns false.
        /// </summary>
        public bool SetCurrentVolume()
        {
            try
            {
                if (_IsXP)
                {
                    StartFFmpeg();
                    _Muted = false;
                }
                else
                {
                    _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.Mute = false;
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Set by HandleXP; decides between the XP mixer and the endpoint volume in each volume and
        /// mute method.
        /// </summary>
        private bool _IsXP = false;
        /// <summary>
        /// Stays -1 until start_live returns live_id; CloseLive sends it to end_live.
        /// </summary>
        private int _LiveID = -1;
        private float _CurrentVolume = 0f;
        /// <summary>
        /// False when no audio input was found; OK is then disabled and btnOK_Click refuses to
        /// start.
        /// </summary>
        private bool _HasMicrophone = true;
        /// <summary>
        /// Cleared only after end_live succeeds; CloseLive returns its negation.
        /// </summary>
        private bool _IsOpen = true;
        /// <summary>
        /// Once true, CallBack returns at once and never relaunches the encoder.
        /// </summary>
        private bool _NormalTerminate = false;
        /// <summary>
        /// Set only on XP, where muting kills the encoder; CallBack stays idle until
        /// SetCurrentVolume clears it.
        /// </summary>
        private bool _Muted = false;
        /// <summary>
        /// When true, GetMicrophone also records a video input name for the push.
        /// </summary>
        private bool _LiveVideo = false;
        /// <summary>
        /// Device name chosen in the combo; key into _DeviceHash and the microphone passed to Push.
        /// </summary>
        public string _SelectedMicrophone = string.Empty;
        /// <summary>
        /// Video device passed to Push; stays empty unless _LiveVideo is set.
        /// </summary>
        private string _SeletedVideo = string.Empty;
        /// <summary>
        /// Top of the XP mixer scale, used to convert to and from the 0–100 slider.
        /// </summary>
        private const float _MaxVolume = 65535;
        /// <summary>
        /// Maps DirectShow device names to the NAudio capture endpoints paired with them by
        /// position.
        /// </summary>
        private Dictionary<string, MMDevice> _DeviceHash = new Dictionary<string, MMDevice>();
        private PermissionForm _PermissionForm = null;
        /// <summary>
        /// Snapshot of the selection when the settings dialog opened; btnOK_Click relaunches the
        /// encoder only when the current selection differs.
        /// </summary>
        private string selectedMicrophone = string.Empty;
        /// <summary>
        /// Timer that drives CallBack; stopped by CloseTimer.
        /// </summary>
        private System.Threading.Timer _FFMpegTimer = null;
        /// <summary>
        /// Settings mode, set by the one-argument constructor.
        /// </summary>
        private bool _LiveSetting = false;
        /// <summary>
        /// Push URL from start_live, reused by StartFFmpeg for every relaunch.
        /// </summary>
        private string _StartLive = string.Empty;
        /// <summary>
        /// Identities from PotServer.GetConnectedPotDevices, refreshed before each permission check
        /// and start request.
        /// </summary>
        private string[] _BoardIdentity;
        /// <summary>
        /// Encoder process adopted by CallBack; reset to null on each launch through StartFFmpeg.
        /// </summary>
        private Process _FFMpegProc;
        /// <summary>
        /// Controls both local playback of the captured audio and whether the meter is shown.
        /// </summary>
        private static bool NeedWaveOut = true;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ComboBox cbMicrophone;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pbSound;
        private System.Windows.Forms.TrackBar trackBar1;
        private System.Windows.Forms.Label lblVolume;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label label4;
        private VolumeBar volumeBar;
        private System.Windows.Forms.PictureBox imgVolume;
        private System.Windows.Forms.Label lblNoDevice;
        private System.Windows.Forms.Label lblTesting;
        private System.Windows.Forms.LinkLabel lblHelp;

        /// <summary>
        /// Returns 0 to 1 for the slider. On XP a mixer reading of 32767 gives 32767 / 65535 ≈
        /// 0.49999, which Init turns into (int)49.999 = 49. Elsewhere the endpoint scalar is read
        /// directly; a missing selection or any failure gives 0.
        /// </summary>
        private float GetCurrentVolume()
        {
            try
            {
                if (_IsXP)
                {
                    return (float)InputWaveStreamVolumeControl.MixerState.GetVolume() / _MaxVolume;
                }
                if (string.IsNullOrEmpty(_SelectedMicrophone) || !_DeviceHash.ContainsKey(_SelectedMicrophone))
                {
                    return 0;
                }
                else
                {
                    return _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.MasterVolumeLevelScalar;
                }
            }
            catch { }
            return 0;
        }
        /// <summary>
        /// Becomes true when the XP fix script prints its completion line, or at once on other
        /// systems or if launching the script fails; btnOK_Click waits for it before pushing.
        /// </summary>
        private bool _Completed = false;
        /// <summary>
        /// The PermissionForm is created once here and reused by every refused CheckPermission.
        /// </summary>
        public LiveFormNew()
        {
            InitializeComponent();
            Application.EnableVisualStyles();
            _PermissionForm = new PermissionForm();
        }
        /// <summary>
        /// Opens the dialog in settings mode: the earlier microphone choice is restored, no
        /// monitoring capture starts, and OK relaunches the encoder only when the microphone
        /// changed.
        /// </summary>
        public LiveFormNew(bool liveSetting)
            : this()
        {
            _LiveSetting = true;
        }
        /// <summary>
        /// Ends the broadcast. Returns true only once the server has accepted end_live; after a
        /// failed request or an exception _IsOpen stays true, the result is false, and the encoder
        /// and timer keep running.
        /// </summary>
        public bool CloseLive()
        {
            try
            {
                // The broadcast is named by _LiveID, which is still -1 if start_live never
                // succeeded.
                var jreq = new
                {
                    UserID = Globals.ThisAddIn.ActiveUser.UserID,
                    Auth = Globals.ThisAddIn.ActiveUser.Auth,
                    V = "1.5",
                    L = ResourcesManager.CurrentUsedCultureName,
                    LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                    LiveId = _LiveID//直播ID
                };
                var resJson = Utils.PostJSON("/api/lesson/live/end_live/", jreq, 1000 * 100);
                if (resJson.OK)
                {
                    // Set before the kill so the watchdog does not restart the encoder it sees
                    // exit; under the watchdog's lock, so a tick already past its check ends first
                    // and the encoder it started is killed below.
                    lock (this)
                    {
                        _NormalTerminate = true;
                    }
                    var ffmpegs = FFmpeg.GetProcesses();
                    foreach (var p in ffmpegs)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {
                        }
                    }
                    // The timer is stopped after the kill; with _NormalTerminate already set, any
                    // tick still running returns early.
                    _IsOpen = false;
                    CloseTimer();
                }
            }
            catch
            {
            }
            return !_IsOpen;
        }

        /// <summary>
        /// Closes with OK without starting a broadcast; setting DialogResult ends a modal dialog,
        /// and the culture handler is removed here as well as in OnClosing.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            ResourcesManager.CultureChanged -= ResourcesManager_CultureChanged;
            DialogResult = DialogResult.OK;
        }
        /// <summary>
        /// Order matters: GetMicrophone fills _DeviceHash and the selection and HandleXP sets
        /// _IsXP, both before GetCurrentVolume reads the level that the slider, label and icon then
        /// show.
        /// </summary>
        private void Init()
        {
            try
            {
                GetMicrophone();
                HandleXP();
                float volume = GetCurrentVolume();
                trackBar1.Value = (int)(volume * 100);
                lblVolume.Text = trackBar1.Value.ToString();
                SetVolumnImg(trackBar1.Value);
            }
            catch
            { }
        }
        /// <summary>
        /// Windows XP is recognised as NT 5.1. Only there the fix script in the folder above
        /// FFmpegPath is run and _Completed waits for its completion line; otherwise, or if
        /// anything throws, _Completed is set at once so btnOK_Click does not wait.
        /// </summary>
        private void HandleXP()
        {
            try
            {
                var ver = Environment.OSVersion;
                bool xp = ver.Platform == PlatformID.Win32NT && ver.Version.Major == 5 && ver.Version.Minor == 1;
                _IsXP = xp;
                if (xp)
                {
                    ProcessStartInfo sti = new ProcessStartInfo(Path.Combine(Config.Instance.FFmpegPath, "..", "fixff.cmd"))
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        WorkingDirectory = Path.Combine(Config.Instance.FFmpegPath, "..")
                    };
                    using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                    {
                        process.StartInfo = sti;
                        process.Start();
                        // Attaching the handler before BeginOutputReadLine is enough, since output
                        // lines are only delivered once asynchronous reading starts.
                        process.OutputDataReceived += P_OutputDataReceived;
                        process.BeginOutputReadLine();
                    }
                }
                else
                {
                    _Completed = true;
                }
            }
            catch
            {
                _Completed = true;
            }
        }
        /// <summary>
        /// The slider runs 0 to 100 (Maximum is set in InitializeComponent); each move updates the
        /// icon, the number and the device volume.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            int volume = trackBar1.Value;
            SetVolumnImg(volume);
            lblVolume.Text = volume.ToString();
            SetVolume(volume);
        }


        /// <summary>
        /// Builds the combo list and _DeviceHash. DirectShow audio input names are paired with
        /// active capture endpoints by index, so the i-th name gets the i-th endpoint: with three
        /// names and two endpoints the third name has no entry, and volume calls for it change
        /// nothing.
        /// </summary>
        private void GetMicrophone()
        {
            List<string> ls = new List<string>();
            try
            {
                ArrayList AudDevs = new ArrayList();
                string strError = "";
                DeveiceUtils.GetDevicesOfCat(DeviceEnum.AudioInputDevice, out AudDevs, out strError);
                foreach (DsDevice info in AudDevs)
                {
                    ls.Add(info.Name);
                }
                if (_LiveVideo)
                {
                    // The loop keeps overwriting, so the last video input listed is the one kept.
                    DeveiceUtils.GetDevicesOfCat(DeviceEnum.VideoInputDevice, out AudDevs, out strError);
                    foreach (DsDevice info in AudDevs)
                    {
                        _SeletedVideo = info.Name;
                    }
                }
            }
            catch
            {
            }
            // A failure in this block only hides the meter; the name list from the first block is
            // still bound in finally.
            List<MMDevice> results = new List<MMDevice>();
            try
            {
                MMDeviceCollection col = (new MMDeviceEnumerator()).EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
                foreach (MMDevice device in col)
                {
                    results.Add(device);

                }
                for (int i = 0; i < ls.Count; i++)
                {
                    if (results.Count > i)
                    {
                        _DeviceHash[ls[i]] = results[i];
                    }
                }
                volumeBar.Visible = true;
                imgVolume.Visible = true;
            }
            catch
            {
                volumeBar.Visible = false;
                imgVolume.Visible = false;
                lblTesting.Visible = false;
            }
            finally
            {
                // With no names a localized placeholder is shown, OK is disabled and the help link
                // appears.
                if (ls.Count == 0)
                {
                    if (ResourcesManager.CurrentUsedCultureName.ToLower() == "zh-cn")
                    {
                        ls.Add("没有检测到麦克风");
                    }
                    else
                    {
                        ls.Add("No microphone tested");
                    }
                    lblNoDevice.Visible = true;
                    lblHelp.Visible = true;
                    lblTesting.Visible = false;
                    _HasMicrophone = false;
                    this.btnOK.Enabled = false;
                    cbMicrophone.DataSource = ls;
                    imgVolume.Image = RainData.Properties.Resources.volume1;
                }
                else
                {
                    // Binding raises SelectedIndexChanged, which overwrites _SelectedMicrophone
                    // with the first item, so the previous choice is kept before.
                    string storedMicrophone = _SelectedMicrophone;
                    cbMicrophone.DataSource = ls;
                    if (_LiveSetting)
                    {
                        // If the stored name is no longer listed, IndexOf gives -1, the selection
                        // is cleared and the handler ignores it, so _SelectedMicrophone keeps the
                        // first item set by the binding.
                        cbMicrophone.SelectedIndex = ls.IndexOf(storedMicrophone);
                        // Taken after restoring, so btnOK_Click compares against what was active
                        // when the dialog opened.
                        selectedMicrophone = _SelectedMicrophone;
                    }
                    imgVolume.Image = RainData.Properties.Resources.volume2;
                    lblNoDevice.Visible = false;
                    lblHelp.Visible = false;
                    if (_DeviceHash != null && _DeviceHash.Count > 0)
                    {
                        lblTesting.Visible = true;
                    }
                }
            }
            // Without local playback no meter data arrives, because WaveOut attaches the meter
            // handler only when NeedWaveOut is set, so the meter and its labels are hidden.
            if (!NeedWaveOut)
            {
                volumeBar.Visible = false;
                imgVolume.Visible = false;
                lblTesting.Visible = false;
                lblHelp.Visible = false;
            }
        }
        /// <summary>
        /// Picks the speaker icon by slider value: 0 to 20 gives sound1, 21 to 80 sound2, above 80
        /// sound3; for example 50 gives sound2.
        /// </summary>
        private void SetVolumnImg(int volume)
        {
            try
            {
                if (volume <= 20)
                {
                    pbSound.Image = RainData.Properties.Resources.sound1;
                }
                else if (volume > 20 && volume <= 80)
                {
                    pbSound.Image = RainData.Properties.Resources.sound2;
                }
                else
                {
                    pbSound.Image = RainData.Properties.Resources.sound3;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Binding the list also fires this. With a string list as data source SelectedValue is the
        /// name itself. Outside settings mode the chosen endpoint is unmuted and capture restarts
        /// on the waveIn device whose number equals the combo index, which again relies on both
        /// device lists sharing one order.
        /// </summary>
        private void cbMicrophone_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbMicrophone.SelectedIndex == -1)
            {
                return;
            }
            _SelectedMicrophone = cbMicrophone.SelectedValue.ToString();
            if (!_LiveSetting)
            {
                var mmd = GetDevice();
                if (mmd != null)
                {
                    mmd.AudioEndpointVolume.Mute = false;
                }
                WaveIn(cbMicrophone.SelectedIndex);
            }
        }
        /// <summary>
        /// Gives null instead of throwing when the selection has no endpoint.
        /// </summary>
        private MMDevice GetDevice()
        {
            try
            {
                return _DeviceHash[_SelectedMicrophone];
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Reapplies localized texts and layout from LiveForm's resources on the UI thread; called
        /// at load and whenever the culture changes.
        /// </summary>
        private void ApplyResources()
        {
            this.Invoke(new MethodInvoker(() =>
            {
                var resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveForm));
                ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
                this.panel1.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.imgVolume)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbSound)).BeginInit();
                this.SuspendLayout();
                // 
                // pictureBox1
                // 
                resources.ApplyResources(this.pictureBox1, "pictureBox1");
                this.pictureBox1.Name = "pictureBox1";
                // 
                // panel1
                // 
                resources.ApplyResources(this.panel1, "panel1");
                this.panel1.Name = "panel1";
                // 
                // lblHelp
                // 
                resources.ApplyResources(this.lblHelp, "lblHelp");
                this.lblHelp.Name = "lblHelp";
                // 
                // lblNoDevice
                // 
                resources.ApplyResources(this.lblNoDevice, "lblNoDevice");
                this.lblNoDevice.Name = "lblNoDevice";
                // 
                // lblTesting
                // 
                resources.ApplyResources(this.lblTesting, "lblTesting");
                this.lblTesting.Name = "lblTesting";
                // 
                // imgVolume
                // 
                resources.ApplyResources(this.imgVolume, "imgVolume");
                this.imgVolume.Name = "imgVolume";
                // 
                // volumeBar
                // 
                resources.ApplyResources(this.volumeBar, "volumeBar");
                this.volumeBar.Name = "volumeBar";
                // 
                // lblVolume
                // 
                var temp = this.lblVolume.Text;
                resources.ApplyResources(this.lblVolume, "lblVolume");
                this.lblVolume.Name = "lblVolume";
                this.lblVolume.Text = temp;
                // 
                // trackBar1
                // 
                resources.ApplyResources(this.trackBar1, "trackBar1");
                this.trackBar1.Name = "trackBar1";
                // 
                // pbSound
                // 
                resources.ApplyResources(this.pbSound, "pbSound");
                this.pbSound.Name = "pbSound";
                // 
                // label2
                // 
                resources.ApplyResources(this.label2, "label2");
                this.label2.Name = "label2";
                // 
                // cbMicrophone
                // 
                resources.ApplyResources(this.cbMicrophone, "cbMicrophone");
                this.cbMicrophone.Name = "cbMicrophone";
                // 
                // label1
                // 
                resources.ApplyResources(this.label1, "label1");
                this.label1.Name = "label1";
                // 
                // btnOK
                // 
                resources.ApplyResources(this.btnOK, "btnOK");
                this.btnOK.Name = "btnOK";
                // 
                // label4
                // 
                resources.ApplyResources(this.label4, "label4");
                this.label4.Name = "label4";
                // 
                // LiveForm
                // 
                resources.ApplyResources(this, "$this");

                ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
                this.panel1.ResumeLayout(false);
                this.panel1.PerformLayout();
                ((System.ComponentModel.ISupportInitialize)(this.imgVolume)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbSound)).EndInit();
                this.ResumeLayout(false);
                this.PerformLayout();
            }));
        }

        /// <summary>
        /// Asks the server whether the active user may go live in this lesson. Returns 1 when
        /// permitted, 2 when refused (the PermissionForm shows the server's message), and 0 on a
        /// failed request, an exception or a non-2xx status; in that last case a
        /// NoPermissionMessage from the server is copied into the ref argument.
        /// </summary>
        public int CheckPermission(ref string noPermissionMessage)
        {
            int result = 0;
            Rain.Data.CallRet resJson = null;
            try
            {
                bool hasNew;
                _BoardIdentity = PotServer.GetConnectedPotDevices(out hasNew);
                var jreq = new
                {
                    UserID = Globals.ThisAddIn.ActiveUser.UserID,
                    Auth = Globals.ThisAddIn.ActiveUser.Auth,
                    V = "1.5",
                    L = ResourcesManager.CurrentUsedCultureName,
                    LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                    Type = 1,
                    BoardIdentity = _BoardIdentity
                };
                // The logged copy of the request leaves out Auth.
                Globals.ThisAddIn.log(string.Format("Check permission request:{0}", JsonConvert.SerializeObject(new { jreq.UserID, jreq.V, jreq.L, jreq.LessonID, jreq.Type, jreq.BoardIdentity })), Rain.Definations.LogLevel.Fatal);
                resJson = Utils.PostJSON("/api/lesson/pc_check_permission", jreq, 1000 * 100);
                if (resJson.OK)
                {
                    JObject jres = JObject.Parse(resJson.Response);
                    int status = Convert.ToInt32(jres["Status"]);
                    // Data holds a JSON string that is parsed a second time.
                    string data = jres["Data"].ToString();
                    jres = JObject.Parse(data);

                    // Integer division accepts any 2xx status: 200 and 204 give 2, while 302 gives
                    // 3.
                    if (status / 100 == 2)
                    {
                        if ((bool)jres["HasPermission"])
                        {
                            result = 1;
                        }
                        else
                        {
                            result = 2;
                            _PermissionForm.StartPosition = FormStartPosition.CenterScreen;
                            _PermissionForm.TopMost = true;
                            _PermissionForm.Show();
                            _PermissionForm.SetText((string)jres["NoPermissionMessage"]);
                        }
                    }
                    else if (jres.ContainsKey("NoPermissionMessage"))
                    {
                        noPermissionMessage = (string)jres["NoPermissionMessage"];
                    }
                }
                else
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }));
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(string.Format("Check permission error:{0}", ex.ToString()), Rain.Definations.LogLevel.Fatal);
                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                {
                    System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }));
            }
            // Only refused or failed checks log the raw reply; resJson is still null if the
            // failure came before the request.
            if (result == 0 || result == 2)
            {
                Globals.ThisAddIn.log(string.Format("Check permission response:{0}", JsonConvert.SerializeObject(resJson)), Rain.Definations.LogLevel.Fatal);
            }
            return result;
        }
        /// <summary>
        /// In settings mode the encoder is relaunched only when the microphone changed, then the
        /// dialog closes with OK. Otherwise the server is asked for a broadcast and the dialog
        /// closes with Yes once the push is launched; on any failure it stays open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (_LiveSetting)
            {
                if (selectedMicrophone != _SelectedMicrophone)
                {
                    CloseFFmpeg();
                    StartFFmpeg();
                }
                DialogResult = DialogResult.OK;
            }
            else
            {
                if (!_HasMicrophone)
                {
                    MessageBox.Show(this, RainData.Properties.Resources.startliveerror, RainData.Properties.Resources.String_GENERAL_PROMPT);
                    return;
                }
                bool result = false;
                Rain.Data.CallRet resJson = null;
                try
                {
                    bool hasNew;
                    // Board identities are refreshed right before the request, as in
                    // CheckPermission.
                    _BoardIdentity = PotServer.GetConnectedPotDevices(out hasNew);

                    var jreq = new
                    {
                        UserID = Globals.ThisAddIn.ActiveUser.UserID,
                        Auth = Globals.ThisAddIn.ActiveUser.Auth,
                        V = "1.5",
                        L = ResourcesManager.CurrentUsedCultureName,
                        LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                        BoardIdentity = _BoardIdentity
                    };
                    resJson = Utils.PostJSON("/api/lesson/live/start_live/", jreq, 1000 * 100);
                    if (resJson.OK)
                    {
                        JObject jres = JObject.Parse(resJson.Response);
                        int status = Convert.ToInt32(jres["Status"]);
                        string data = jres["Data"].ToString();
                        jres = JObject.Parse(data);
                        if (status / 100 == 2)
                        {
                            string liveUrl = (string)jres["live_urls"];
                            _LiveID = (int)jres["live_id"];
                            // Stored even when empty, in which case StartFFmpeg never pushes
                            // later.
                            _StartLive = liveUrl;
                            // An empty URL leaves result false, so the dialog stays open with no
                            // message.
                            if (!string.IsNullOrEmpty(liveUrl))
                            {
                                // Polls on the UI thread every 50 ms until the XP fix script is
                                // done; on other systems _Completed is already true.
                                while (!_Completed)
                                {
                                    System.Threading.Thread.Sleep(50);
                                }
                                FFmpeg.Create()
                                .WithSource("Directshow")
                                .WithDest(liveUrl)
                                .Push(_SeletedVideo, _SelectedMicrophone, null);
                                // The first CallBack runs 10 s after launch, then every 1 s.
                                _FFMpegTimer = new System.Threading.Timer(CallBack, null, 1000 * 10, 1000);
                                result = true;
                            }
                        }
                        else
                        {
                            // A non-2xx reply shows the server's msg, if it sent one.
                            if (jres.ContainsKey("msg"))
                            {
                                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                                {
                                    System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(jres["msg"].ToString(), RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                }));
                            }

                        }
                    }
                    else
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            System.Windows.Forms.MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, such as a missing live_id, are logged with the raw reply and
                    // shown; the return keeps the dialog open.
                    Globals.ThisAddIn.log(string.Format("Start live error,Exception:{0},Json:{1}", ex.ToString(), JsonConvert.SerializeObject(resJson)), Rain.Definations.LogLevel.Fatal);
                    MessageBox.Show(this, string.Format(RainData.Properties.Resources.startliveerror + ":{0}", ex.Message), RainData.Properties.Resources.String_GENERAL_PROMPT);
                    return;
                }
                if (result)
                {
                    DialogResult = DialogResult.Yes;
                }
            }
        }

        /// <summary>
        /// Timer callback, runs on a thread-pool thread. Does nothing once the broadcast has been
        /// ended through CloseLive, or while muted on XP, so a deliberate kill is not undone.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void CallBack(object state)
        {
            // Because the method is synchronized on this instance, ticks never overlap, and the
            // flags are read only while SetMute and CloseLive are outside their lock blocks.
            if (_NormalTerminate || _Muted)
            {
                return;
            }
            // The encoder process is found by name among this program's ffmpeg processes, and the
            // first match is adopted.
            if (_FFMpegProc == null)
            {
                var pss = FFmpeg.GetProcesses();
                if (pss != null && pss.Length > 0)
                {
                    _FFMpegProc = pss[0];
                }
            }
            // A missing or exited encoder is launched again; StartFFmpeg clears _FFMpegProc, so
            // the next tick adopts the new process.
            if (_FFMpegProc == null || _FFMpegProc.HasExited)
            {
                StartFFmpeg();
            }
        }

        /// <summary>
        /// Runs on a background thread for each output line of the fix script; only the exact line
        /// "-- done. --" marks it complete, and the null sent at end of stream is ignored.
        /// </summary>
        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == "-- done. --")
            {
                _Completed = true;
            }
        }

        /// <summary>
        /// Init runs before ApplyResources, so the label text kept there already holds the volume;
        /// settings mode then hides the meter that Init may have shown.
        /// </summary>
        private void LiveForm_Load(object sender, EventArgs e)
        {
            Init();
            ApplyResources();
            ResourcesManager.CultureChanged += new EventHandler(ResourcesManager_CultureChanged);
            if (_LiveSetting)
            {
                this.LiveSetting();
            }
        }

        /// <summary>
        /// Re-localizes the open dialog; unsubscribed in OnClosing and pictureBox1_Click.
        /// </summary>
        void ResourcesManager_CultureChanged(object sender, EventArgs e)
        {
            ApplyResources();
        }

        /// <summary>
        /// Monitoring capture, its playback queue and output device, replaced on each microphone
        /// change.
        /// </summary>
        private WaveInEvent _WaveIn;
        private BufferedWaveProvider bwp;
        private WaveOut _WaveOut;
        /// <summary>
        /// The previous capture is unhooked and disposed first, so only one device records. 8000
        /// Hz, 16-bit mono gives 16000 bytes per second, two bytes per sample as
        /// waveIn_DataAvailable reads them.
        /// </summary>
        private void WaveIn(int deviceNumber)
        {
            try
            {
                if (_WaveIn != null)
                {
                    _WaveIn.DataAvailable -= new System.EventHandler<NAudio.Wave.WaveInEventArgs>(waveIn_DataAvailable);
                    _WaveIn.StopRecording();
                    _WaveIn.Dispose();
                }
                _WaveIn = new WaveInEvent();
                _WaveIn.WaveFormat = new WaveFormat(8000, 16, 1);
                _WaveIn.DeviceNumber = deviceNumber;
                _WaveIn.StartRecording();
                WaveOut();
            }
            catch { }
        }

        /// <summary>
        /// Restarts local playback on a fresh buffer in the capture's format.
        /// DiscardOnBufferOverflow drops incoming samples instead of throwing when playback falls
        /// behind. The meter handler is attached only here, so without NeedWaveOut nothing is
        /// metered.
        /// </summary>
        private void WaveOut()
        {
            if (_WaveOut != null)
            {
                _WaveOut.Stop();
                _WaveOut.Dispose();
            }
            if (bwp != null)
            {
                bwp.ClearBuffer();
            }
            if (NeedWaveOut)
            {
                bwp = new BufferedWaveProvider(_WaveIn.WaveFormat);
                bwp.DiscardOnBufferOverflow = true;
                _WaveOut = new WaveOut();
                _WaveOut.Init(bwp);
                _WaveOut.Play();
                _WaveIn.DataAvailable += new System.EventHandler<NAudio.Wave.WaveInEventArgs>(waveIn_DataAvailable);
            }
        }

        /// <summary>
        /// Capture events arrive off the UI thread and are run again on it through Invoke. At
        /// slider 0 the meter shows zero and nothing is queued for playback.
        /// </summary>
        void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        waveIn_DataAvailable(sender, e);
                    }));
                }
                else
                {
                    if (trackBar1.Value == 0)
                    {
                        volumeBar.Repaint(0, 7, true);
                        return;
                    }
                    bwp.AddSamples(e.Buffer, 0, e.BytesRecorded);
                    // The level is the mean absolute sample scaled so that 20% of full scale reads
                    // 100: val = sum * 500 / (samples * 32767). For example 400 samples of
                    // amplitude 3277 give 1310800 * 500 / 13106800 ≈ 50.
                    int vTop = 32767;
                    short val = 0;
                    int vSum = 0;
                    for (int i = 0; i < e.BytesRecorded; i += 2)
                    {
                        byte[] sampleBytes = new byte[] { e.Buffer[i], e.Buffer[i + 1] };
                        // Math.Abs on -32768 would overflow a short, so that sample counts as
                        // 32767.
                        if (BitConverter.ToInt16(sampleBytes, 0) == -32768)
                        {
                            vSum += 32767;
                        }
                        else
                        {
                            vSum += Math.Abs(BitConverter.ToInt16(sampleBytes, 0));
                        }
                    }
                    val = (short)((vSum * 500.0) / ((e.BytesRecorded / 2) * vTop));
                    if (val >= 100)
                    {
                        val = 100;
                    }
                    volumeBar.Repaint(val, 7, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Releases the culture handler and the capture and playback devices when the dialog
        /// closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            ResourcesManager.CultureChanged -= ResourcesManager_CultureChanged;
            base.OnClosing(e);
            // Calls the private parameterless Dispose below, which releases only the audio
            // objects.
            Dispose();
        }

        /// <summary>
        /// Unhooks the meter, stops capture and playback and clears the queue; errors are ignored.
        /// </summary>
        private void Dispose()
        {
            try
            {
                if (_WaveIn != null)
                {
                    _WaveIn.DataAvailable -= new System.EventHandler<NAudio.Wave.WaveInEventArgs>(waveIn_DataAvailable);
                    _WaveIn.StopRecording();
                    _WaveIn.Dispose();
                }
                if (_WaveOut != null)
                {
                    _WaveOut.Stop();
                    _WaveOut.Dispose();
                }
                if (bwp != null)
                {
                    bwp.ClearBuffer();
                }
            }
            catch { }
        }
        /// <summary>
        /// Change(-1, -1) is Timeout.Infinite for both times, so no further ticks are scheduled
        /// before the timer is disposed.
        /// </summary>
        private void CloseTimer()
        {
            if (_FFMpegTimer != null)
            {
                _FFMpegTimer.Change(-1, -1);
                _FFMpegTimer.Dispose();
            }
        }

        /// <summary>
        /// Disposes the designer components container before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls from LiveForm's resources, sets the slider range to 0–100 and wires
        /// the close picture, slider, combo, OK button and Load handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveForm));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblHelp = new System.Windows.Forms.LinkLabel();
            this.lblNoDevice = new System.Windows.Forms.Label();
            this.lblTesting = new System.Windows.Forms.Label();
            this.imgVolume = new System.Windows.Forms.PictureBox();
            this.volumeBar = new VolumeBar();
            this.lblVolume = new System.Windows.Forms.Label();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.pbSound = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbMicrophone = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgVolume)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbSound)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(248, 248, 248);
            this.panel1.Controls.Add(this.lblHelp);
            this.panel1.Controls.Add(this.lblNoDevice);
            this.panel1.Controls.Add(this.lblTesting);
            this.panel1.Controls.Add(this.imgVolume);
            this.panel1.Controls.Add(this.volumeBar);
            this.panel1.Controls.Add(this.lblVolume);
            this.panel1.Controls.Add(this.trackBar1);
            this.panel1.Controls.Add(this.pbSound);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.cbMicrophone);
            this.panel1.Controls.Add(this.label1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // lblHelp
            // 
            resources.ApplyResources(this.lblHelp, "lblHelp");
            this.lblHelp.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lblHelp.LinkColor = System.Drawing.Color.FromArgb(80, 150, 245);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.TabStop = true;
            // 
            // lblNoDevice
            // 
            resources.ApplyResources(this.lblNoDevice, "lblNoDevice");
            this.lblNoDevice.ForeColor = System.Drawing.Color.FromArgb(155, 155, 155);
            this.lblNoDevice.Name = "lblNoDevice";
            // 
            // lblTesting
            // 
            resources.ApplyResources(this.lblTesting, "lblTesting");
            this.lblTesting.BackColor = System.Drawing.Color.FromArgb(248, 248, 248);
            this.lblTesting.ForeColor = System.Drawing.Color.FromArgb(155, 155, 155);
            this.lblTesting.Name = "lblTesting";
            // 
            // imgVolume
            // 
            resources.ApplyResources(this.imgVolume, "imgVolume");
            this.imgVolume.Name = "imgVolume";
            this.imgVolume.TabStop = false;
            // 
            // volumeBar
            // 
            resources.ApplyResources(this.volumeBar, "volumeBar");
            this.volumeBar.Name = "volumeBar";
            // 
            // lblVolume
            // 
            resources.ApplyResources(this.lblVolume, "lblVolume");
            this.lblVolume.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.lblVolume.Name = "lblVolume";
            // 
            // trackBar1
            // 
            this.trackBar1.LargeChange = 1;
            resources.ApplyResources(this.trackBar1, "trackBar1");
            this.trackBar1.Maximum = 100;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.TabStop = false;
            this.trackBar1.TickFrequency = 2;
            this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            // 
            // pbSound
            // 
            resources.ApplyResources(this.pbSound, "pbSound");
            this.pbSound.Name = "pbSound";
            this.pbSound.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label2.Name = "label2";
            // 
            // cbMicrophone
            // 
            resources.ApplyResources(this.cbMicrophone, "cbMicrophone");
            this.cbMicrophone.FormattingEnabled = true;
            this.cbMicrophone.Name = "cbMicrophone";
            this.cbMicrophone.SelectedIndexChanged += new System.EventHandler(this.cbMicrophone_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label1.Name = "label1";
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.Color.FromArgb(80, 150, 245);
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label4.Name = "label4";
            // 
            // LiveForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureBox1);
            this.Name = "LiveForm";
            this.Load += new System.EventHandler(this.LiveForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgVolume)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbSound)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
