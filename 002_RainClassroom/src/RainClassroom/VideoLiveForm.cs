using AForge.Controls;
using AForge.Video;
using AForge.Video.DirectShow;
using HidSharp;
using InputWaveStreamVolumeControl;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetMQ;
using NetMQ.Sockets;
using Rain;
using Rain.Data;
using Rain.Definations;
using RainClassroom.Pot;
using RainData;
using RainForms;
using RainUtils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace RainClassroom
{
    /// <summary>
    /// A dialog whose DialogResult tells the caller what happened: OK after closing, after a source
    /// switch or after confirming in setting mode, and Yes once a stream, local or external, has
    /// been started.
    /// </summary>
    public class VideoLiveForm : ShadowForm
    {
        /// <summary>
        /// Both timers are created with Timeout.Infinite as due time and period, so neither fires
        /// until StartSpeedTest or the preview code arms it with Change.
        /// </summary>
        public VideoLiveForm()
        {
            this.InitializeComponent();
            Application.EnableVisualStyles();
            // One PermissionForm is kept for the dialog's lifetime; CheckPermission shows and
            // reuses it instead of making a new one on each refusal.
            _PermissionForm = new PermissionForm();
            this.Reset();
            // DropDownList makes both combo boxes selection-only, so their text always comes from
            // the bound device lists.
            this.cbMicrophone.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbVideo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.screenTimer = new System.Threading.Timer(RefreshScreenPreview, null, Timeout.Infinite, Timeout.Infinite);
            _checkNetSpeedTimer = new System.Threading.Timer(CheckNetSpeedResult, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Setting mode is turned on whichever value is passed. In it the device pickers and
        /// preview are disabled and the external link hidden, so the dialog only shows the current
        /// devices, and btnOK_Click restarts the encoder instead of starting a new live session.
        /// </summary>
        public VideoLiveForm(bool liveSetting) : this()
        {
            this._LiveSetting = true;
            this.externalLink.Visible = false;
            this.cbMicrophone.DropDownStyle = ComboBoxStyle.DropDown;
            this.cbVideo.DropDownStyle = ComboBoxStyle.DropDown;
            this.cbVideo.Enabled = false;
            this.cbMicrophone.Enabled = false;
            this.cbPreview.Enabled = false;
        }


        /// <summary>
        /// Carries everything the encoder is started with: source kind, screen offset and size,
        /// aspect ratio, resolution, bitrate, frame rate and mute state. Switch, btnOK_Click,
        /// SetMute and SetCurrentVolume all write it, and StartFFmpeg reads it on each restart.
        /// </summary>
        public LiveSetting liveSetting = new LiveSetting();
        /// <summary>
        /// The cbVideo index the stream last started or switched to; -1 until then. Switch compares
        /// it with the current selection and does nothing when they match, and ShowSwitching uses
        /// it to pick the screen or camera message.
        /// </summary>
        public int selectedIndex = -1;

        /// <summary>
        /// Replaced in Init by the add-in's stored volume; the 50 here is only the value before
        /// Init runs.
        /// </summary>
        private float DefaultVolume = 50;
        /// <summary>
        /// Only assigned here, so GetMicrophone enumerates cameras on every load.
        /// </summary>
        private bool _LiveVideo = true;

        private PermissionForm _PermissionForm;
        private FilterInfoCollection _VideoDevices;
        /// <summary>
        /// Keys are DirectShow audio input names as shown in cbMicrophone, values are the NAudio
        /// capture endpoints paired with them by list position; volume, mute and level calls look
        /// up the selected name here and do nothing when it is missing.
        /// </summary>
        private Dictionary<string, MMDevice> _DeviceHash = new Dictionary<string, MMDevice>();
        /// <summary>
        /// Cleared by GetMicrophone when no audio input is found; together with _HasVideo it makes
        /// btnOK_Click refuse to start a stream in normal mode.
        /// </summary>
        private bool _HasMicrophone = true;
        private bool _HasVideo = true;
        private bool _LiveSetting = false;

        /// <summary>
        /// Follows cbMicrophone through its selection handler and is passed to ffmpeg as the audio
        /// device; the private selectedMicrophone below is a snapshot taken before the list is
        /// bound, used to tell whether setting mode changed anything.
        /// </summary>
        public string _SelectedMicrophone = string.Empty;
        /// <summary>
        /// Follows cbVideo through its selection handler and is passed to ffmpeg as the video
        /// device when VideoPermit is set; selectedVideo holds its value from before the list was
        /// bound.
        /// </summary>
        public string _SeletedVideo = string.Empty;
        private string selectedMicrophone = string.Empty;
        private string selectedVideo = string.Empty;

        private System.Threading.Timer _checkNetSpeedTimer;
        private System.Threading.Timer screenTimer;
        /// <summary>
        /// Set by CloseLive once the live session is ended; CallBack returns at once while it is
        /// true, so the watchdog stops relaunching the encoder.
        /// </summary>
        private bool _NormalTerminate;
        /// <summary>
        /// Refreshed from PotServer right before each server request, so every post carries the
        /// devices connected at that moment.
        /// </summary>
        private string[] _BoardIdentity;
        /// <summary>
        /// Camera opened only to read its capabilities for the aspect ratio, or for the preview
        /// player. Cleared whenever the cbVideo selection changes, so the next start or switch
        /// opens the newly chosen device.
        /// </summary>
        private VideoCaptureDevice videoSource;
        /// <summary>
        /// Cleared by CloseLive after a successful teardown; CloseLive returns its negation, so
        /// true means the stream was closed.
        /// </summary>
        private bool _IsOpen = true;
        /// <summary>
        /// Stream URL returned by start_live; StartFFmpeg does nothing while it is empty, so no
        /// watchdog restart can happen before a session exists.
        /// </summary>
        public string _StartLive = string.Empty;

        #region PictureBox
        /// <summary>
        /// The culture handler is removed here as well as in OnClosing, because setting
        /// DialogResult closes the dialog.
        /// </summary>
        private void pbClose_Click(object sender, EventArgs e)
        {
            Rain.ResourcesManager.CultureChanged -= new EventHandler(ResourcesManager_CultureChanged);

            this.DialogResult = DialogResult.OK;
        }
        #endregion

        private void ResourcesManager_CultureChanged(object sender, EventArgs e)
        {
            this.ApplyResources();
        }

        /// <summary>
        /// Reapplies the localized resources to every control for the current culture, then
        /// refreshes the speed display. Invoke runs the body on the UI thread and waits for it, so
        /// the method can be called from the culture event as well as from Load.
        /// </summary>
        private void ApplyResources()
        {
            base.Invoke(new MethodInvoker(() =>
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(VideoLiveForm));
                System.Globalization.CultureInfo info = Rain.ResourcesManager.CurrentResourcesCulture;

                // Layout is suspended on each container and BeginInit called on each image control
                // so the many size and text changes below are applied in one layout pass at the
                // end.
                this.panel1.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
                this.panel2.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pbVideo)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbSound)).BeginInit();
                this.videoSourcePlayer.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pbVideo1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbClose)).BeginInit();
                this.SuspendLayout();
                // btnOK
                resources.ApplyResources(this.btnOK, "btnOK", info);
                // panel1
                resources.ApplyResources(this.panel1, "panel1", info);
                // pictureBox1
                resources.ApplyResources(this.pictureBox1, "pictureBox1");
                // linkLabel_ReCheckSpeed
                resources.ApplyResources(this.linkLabel_ReCheckSpeed, "linkLabel_ReCheckSpeed", info);
                // label_NetSpeedResult
                resources.ApplyResources(this.label_NetSpeedResult, "label_NetSpeedResult", info);
                // label9
                resources.ApplyResources(this.label9, "label9", info);
                // panel2
                resources.ApplyResources(this.panel2, "panel2", info);
                // pbVideo
                resources.ApplyResources(this.pbVideo, "pbVideo", info);
                // label8
                resources.ApplyResources(this.label8, "label8", info);
                // cbPreview
                resources.ApplyResources(this.cbPreview, "cbPreview", info);
                // cbVideo
                resources.ApplyResources(this.cbVideo, "cbVideo", info);
                // label7
                resources.ApplyResources(this.label7, "label7", info);
                // outputBar
                resources.ApplyResources(this.outputBar, "outputBar", info);
                // label6
                resources.ApplyResources(this.label6, "label6", info);
                // cbOutput
                resources.ApplyResources(this.cbOutput, "cbOutput", info);
                // label5
                resources.ApplyResources(this.label5, "label5", info);
                // inputBar
                resources.ApplyResources(this.inputBar, "inputBar", info);
                // label3
                resources.ApplyResources(this.label3, "label3", info);
                // lblVolume
                resources.ApplyResources(this.lblVolume, "lblVolume", info);
                // The slider value is written after lblVolume's resources, because applying the
                // resources replaces the label text with the stored default.
                this.lblVolume.Text = this.trackBar1.Value.ToString();
                // trackBar1
                resources.ApplyResources(this.trackBar1, "trackBar1", info);
                // pbSound
                resources.ApplyResources(this.pbSound, "pbSound", info);
                // label2
                resources.ApplyResources(this.label2, "label2", info);
                // cbMicrophone
                resources.ApplyResources(this.cbMicrophone, "cbMicrophone", info);
                // label1
                resources.ApplyResources(this.label1, "label1", info);
                // videoSourcePlayer
                resources.ApplyResources(this.videoSourcePlayer, "videoSourcePlayer", info);
                // pbVideo1
                resources.ApplyResources(this.pbVideo1, "pbVideo1", info);
                // label4
                resources.ApplyResources(this.label4, "label4", info);
                // pbClose
                resources.ApplyResources(this.pbClose, "pbClose", info);
                // hdLink
                resources.ApplyResources(this.hdLink, "hdLink", info);
                // externalLink
                resources.ApplyResources(this.externalLink, "externalLink", info);
                // VideoLiveForm
                resources.ApplyResources(this, "$this", info);
                this.panel1.ResumeLayout(false);
                this.panel1.PerformLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
                this.panel2.ResumeLayout(false);
                ((System.ComponentModel.ISupportInitialize)(this.pbVideo)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbSound)).EndInit();
                this.videoSourcePlayer.ResumeLayout(false);
                ((System.ComponentModel.ISupportInitialize)(this.pbVideo1)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbClose)).EndInit();
                this.ResumeLayout(false);
                this.PerformLayout();

                // The external link is hidden again because reapplying resources can restore its
                // stored visibility; the HD link follows the HDLive feature flag.
                this.externalLink.Visible = false;
                this.hdLink.Visible = Rain.Conf.FuncStatus.HDLive;

                // On each load this either starts a new speed test, when the last result equals
                // -9999, or shows the previous result and offers the recheck link, stopping any
                // polling left from an earlier test.
                if(PerformanceEvaluatorHelper.LastSpeedTestResult == -9999)
                {
                    StartSpeedTest();
                }
                else
                {
                    linkLabel_ReCheckSpeed.Visible = true;
                    _checkNetSpeedTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    ResetNetSpeedTip();
                }
            }));
        }

        /// <summary>
        /// Turns PerformanceEvaluatorHelper.LastSpeedTestResult into one of five messages. Negative
        /// values get the failure text, below 200 the low-speed text, below 1024 the audio-only
        /// text, all in red; below 2000 the standard text and 2000 or more the high-speed text,
        /// both in dark grey. For example 800 gives the audio-only message in red and 1500 the
        /// standard message in grey. The number is formatted into each message.
        /// </summary>
        private void ResetNetSpeedTip()
        {
            try
            {
                if(base.InvokeRequired)
                {
                    // Called from the speed-test timer on a pool thread, so it calls itself again
                    // on the UI thread and the label is only touched there.
                    base.Invoke(new Action(() => { ResetNetSpeedTip(); }));
                }
                else
                {
                    if(PerformanceEvaluatorHelper.LastSpeedTestResult < 0f)
                    {
                        this.label_NetSpeedResult.Text = string.Format(RainData.Properties.Resources.String_LIVE_CHECKSPEEDFAILED, PerformanceEvaluatorHelper.LastSpeedTestResult);
                        this.label_NetSpeedResult.ForeColor = Color.Red;
                    }
                    else if(PerformanceEvaluatorHelper.LastSpeedTestResult < 200)
                    {
                        this.label_NetSpeedResult.Text = string.Format(RainData.Properties.Resources.String_LIVE_VIDEO_LOWSPEEDFORMAT, PerformanceEvaluatorHelper.LastSpeedTestResult);
                        this.label_NetSpeedResult.ForeColor = Color.Red;
                    }
                    else if(PerformanceEvaluatorHelper.LastSpeedTestResult < 1024)
                    {
                        this.label_NetSpeedResult.Text = string.Format(RainData.Properties.Resources.String_LIVE_VIDEO_SPEEDFORMATFORUSEAUDIO, PerformanceEvaluatorHelper.LastSpeedTestResult);
                        this.label_NetSpeedResult.ForeColor = Color.Red;
                    }
                    else if(PerformanceEvaluatorHelper.LastSpeedTestResult < 2000)
                    {
                        this.label_NetSpeedResult.Text = string.Format(RainData.Properties.Resources.String_LIVE_VIDEO_SPEEDFORMATFORSTANTARD, PerformanceEvaluatorHelper.LastSpeedTestResult);
                        this.label_NetSpeedResult.ForeColor = Color.FromArgb(51, 51, 51);
                    }
                    else
                    {
                        this.label_NetSpeedResult.Text = string.Format(RainData.Properties.Resources.String_LIVE_VIDEO_HIGHSPEEDFORMAT, PerformanceEvaluatorHelper.LastSpeedTestResult);
                        this.label_NetSpeedResult.ForeColor = Color.FromArgb(51, 51, 51);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Init runs first so the device lists and volume exist before ApplyResources reads
        /// trackBar1 and decides on the speed test. The culture subscription is undone in
        /// pbClose_Click and OnClosing.
        /// </summary>
        private void VideoLiveForm_Load(object sender, EventArgs e)
        {
            this.Init();
            this.ApplyResources();
            Rain.ResourcesManager.CultureChanged += new EventHandler(ResourcesManager_CultureChanged);
        }

        /// <summary>
        /// Hides the camera player, empties both level bars, enumerates devices, probes the OS,
        /// then restores the stored volume to the slider, icon, label and endpoint. Any exception
        /// stops the remaining steps silently, leaving the slider at its designer value.
        /// </summary>
        private void Init()
        {
            try
            {
                this.videoSourcePlayer.Visible = false;
                
                // The first Repaint argument is the level, as in waveIn_DataAvailable, so both
                // bars start at zero.
                this.inputBar.Repaint(0, 8, true);
                this.outputBar.Repaint(0, 8, true);
                this.GetMicrophone();
                this.HandleXP();

                // The stored volume uses the slider's 0 to 100 scale (Maximum is 100). A value
                // outside that range makes the TrackBar throw, and the catch below skips the rest
                // of Init.
                DefaultVolume = Globals.ThisAddIn.Volume;
                trackBar1.Value = (int)DefaultVolume;
                SetVolumnImg((int)DefaultVolume);
                lblVolume.Text = DefaultVolume.ToString();
                SetVolume(DefaultVolume);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Three icons by range: 0 to 20 gives sound1, 21 to 80 sound2, above 80 sound3. For
        /// example 50 gives sound2 and 81 gives sound3.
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
        /// Returns the microphone volume as 0 to 1. On NT 5.1 it divides the mixer value by 65535,
        /// so 32767 gives about 0.5; elsewhere it reads the selected endpoint's scalar. It returns
        /// 0 when nothing is selected, the name has no endpoint or the read throws.
        /// </summary>
        private float GetCurrentVolume()
        {
            try
            {
                if (_IsXP)
                {
                    return InputWaveStreamVolumeControl.MixerState.GetVolume() / _MaxVolume;
                }
                else
                {
                    if (string.IsNullOrEmpty(_SelectedMicrophone) || !_DeviceHash.ContainsKey(_SelectedMicrophone))
                        return 0;
                    return _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.MasterVolumeLevelScalar;
                }
            }
            catch
            {

            }
            return 0;
        }

        /// <summary>
        /// Full scale of the mixer volume; SetVolume multiplies by it and GetCurrentVolume divides
        /// by it.
        /// </summary>
        private const float _MaxVolume = 65535F;
        private bool _IsXP = false;
        /// <summary>
        /// On NT 5.1 it runs fixff.cmd from the folder above the ffmpeg path and leaves _Completed
        /// false until the script prints its done line. On any other system, or if starting the
        /// script fails, _Completed is set at once. btnOK_Click waits on _Completed before
        /// launching ffmpeg, so the script finishes before the first push.
        /// </summary>
        private void HandleXP()
        {
            try
            {
                // Windows NT with version 5.1 exactly; every other version takes the non-mixer
                // volume path.
                bool isXP = (Environment.OSVersion.Platform == PlatformID.Win32NT) && (Environment.OSVersion.Version.Major == 5) && (Environment.OSVersion.Version.Minor == 1);
                this._IsXP = isXP;
                if (isXP)
                {
                    // The script and its working directory are both resolved one level above
                    // Config.Instance.FFmpegPath.
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(Path.Combine(Config.Instance.FFmpegPath, "..", "fixff.cmd"));
                    startInfo.CreateNoWindow = true;
                    startInfo.UseShellExecute = false;
                    // Redirecting standard output is what lets OutputDataReceived deliver the
                    // script's lines; without it _Completed would never be set on this path.
                    startInfo.RedirectStandardOutput = true;
                    startInfo.WorkingDirectory = Path.Combine(Config.Instance.FFmpegPath, "..");
                    using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                    {
                        p.StartInfo = startInfo;
                        p.Start();
                        // The handler is attached before reading starts, so no line is missed. The
                        // process object is disposed right after starting, but the script keeps
                        // running.
                        p.OutputDataReceived += P_OutputDataReceived;
                        p.BeginOutputReadLine();
                    }
                }
                else
                {
                    // Nothing to wait for off NT 5.1, so the gate in btnOK_Click opens
                    // immediately.
                    _Completed = true;
                }
            }
            catch
            {
                // A failed start also opens the gate, so btnOK_Click does not wait forever for a
                // script that never ran.
                _Completed = true;
            }
        }

        /// <summary>
        /// The gate btnOK_Click polls every 50 ms before launching ffmpeg; it is written by the
        /// process output thread and read on the UI thread.
        /// </summary>
        private bool _Completed = false;
        private void P_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            // Only an exact match on the whole line counts; any other output is ignored.
            if (e.Data == "-- done. --")
            {
                _Completed = true;
            }
        }

        /// <summary>
        /// Runs in two phases: DirectShow names for audio inputs and cameras, then NAudio active
        /// capture endpoints paired with those names by index. The finally block fills both combo
        /// boxes even though the try returns, so the lists are bound whatever happens in the
        /// endpoint phase. With two audio names and one endpoint, only the first name gets a
        /// _DeviceHash entry and volume calls for the second do nothing.
        /// </summary>
        private void GetMicrophone()
        {
            List<string> devices = new List<string>();
            List<string> videoDevices = new List<string>();
            try
            {
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                string err = string.Empty;
                // The error text returned in err is not used; an empty list leads to the
                // placeholder entry below.
                DeveiceUtils.GetDevicesOfCat(DeviceEnum.AudioInputDevice, out list, out err);
                foreach (DsDevice item in list)
                {
                    devices.Add(item.Name);
                }
                if (_LiveVideo)
                {
                    // The order of _VideoDevices matches the camera entries added to videoDevices,
                    // so camera index i in cbVideo maps to _VideoDevices[i] everywhere else.
                    _VideoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                    foreach (FilterInfo item in _VideoDevices)
                    {
                        videoDevices.Add(item.Name);
                    }
                }
            }
            catch
            {

            }
            try
            {
                MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                MMDeviceCollection devs = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
                List<MMDevice> devsTemp = new List<MMDevice>();
                foreach (MMDevice device in devs)
                {
                    devsTemp.Add(device);
                }

                // Pairing is by position only: name i gets endpoint i, and names beyond the
                // endpoint count get no entry.
                for (int i = 0; i < devices.Count; i++)
                {
                    if (devsTemp.Count > i)
                    {
                        _DeviceHash[devices[i]] = devsTemp[i];
                    }
                }
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                // With no audio input, a placeholder entry in Chinese or English is shown,
                // _HasMicrophone is cleared and the OK button disabled, so no stream can start
                // without a microphone.
                if (devices.Count == 0)
                {
                    if (Rain.ResourcesManager.CurrentUsedCultureName.ToLower() == "zh-cn")
                    {
                        devices.Add("没有检测到麦克风");
                    }
                    else
                    {
                        devices.Add("No microphone tested");
                    }
                    _HasMicrophone = false;
                    btnOK.Enabled = false;
                    cbMicrophone.DataSource = devices;
                    pbSound.Image = RainData.Properties.Resources.volume1;
                }
                else
                {
                    // The baseline is taken before the list is bound, because binding selects the
                    // first entry and its handler overwrites _SelectedMicrophone.
                    selectedMicrophone = _SelectedMicrophone;
                    cbMicrophone.DataSource = devices;
                    pbSound.Image = RainData.Properties.Resources.volume2;
                }

                // Automatic toggling needs exactly one camera, screen recording on and one screen,
                // which gives the list [camera, screen]; Switch relies on that layout through
                // Items[0] and Items[1].
                if (videoDevices.Count == 1 && Rain.Conf.FuncStatus.ScreenRecording && screens.Length == 1)
                {
                    this.AutoSwitch = true;
                }
                else
                {
                    this.AutoSwitch = false;
                }
                // With screen recording on, one entry per screen is appended after the cameras, so
                // the last screens.Length items are screens. With two cameras and two screens the
                // list is camera, camera, main screen, screen 2, and index 3 maps to screens[3 -
                // (4 - 2)] = screens[1].
                if (Rain.Conf.FuncStatus.ScreenRecording)
                {
                    if (screens.Length == 1)
                    {
                        if (ResourcesManager.CurrentUsedCultureName.ToLower() == "zh-cn")
                        {
                            videoDevices.Add("桌面录屏");
                        }
                        else
                        {
                            videoDevices.Add("Screen recording");
                        }
                    }
                    else if (screens.Length > 1)
                    {
                        if (ResourcesManager.CurrentUsedCultureName.ToLower() == "zh-cn")
                        {
                            videoDevices.Add("桌面录屏（主显示屏）");
                            // The main display entry comes first, then one numbered entry for each
                            // further screen starting at 2.
                            for (int i = 2; i <= screens.Length; i++)
                            {
                                videoDevices.Add("桌面录屏（显示屏" + i.ToString() + "）");
                            }
                        }
                        else
                        {
                            videoDevices.Add("Share screen(main display)");
                            if (screens.Length > 1)
                            {
                                for (int i = 2; i <= screens.Length; i++)
                                {
                                    videoDevices.Add("Share screen(display" + i.ToString() + ")");
                                }
                            }
                        }
                    }
                    selectedVideo = _SeletedVideo;
                    cbVideo.DataSource = videoDevices;
                }
                else if (videoDevices.Count == 0)
                {
                    if (Rain.ResourcesManager.CurrentUsedCultureName.ToLower() == "zh-cn")
                    {
                        videoDevices.Add("没有检测到视频设备");
                    }
                    else
                    {
                        videoDevices.Add("No video tested");
                    }
                    cbVideo.DataSource = videoDevices;
                    cbPreview.Enabled = false;
                    _HasVideo = false;
                }
                else
                {
                    selectedVideo = _SeletedVideo;
                    cbVideo.DataSource = videoDevices;
                }

                // Setting mode reselects the choices held before binding. IndexOf returns -1 for a
                // name no longer present, which clears the selection; any error is ignored and the
                // bound default stays.
                if (_LiveSetting)
                {
                    try
                    {
                        this.cbMicrophone.SelectedIndex = devices.IndexOf(selectedMicrophone);
                        this.cbVideo.SelectedIndex = videoDevices.IndexOf(selectedVideo);
                    }
                    catch
                    { }
                }

            }


        }
        /// <summary>
        /// Displays are read once, when the form is constructed; all the screen-index arithmetic
        /// uses this array, so its length must match the screen entries added to cbVideo.
        /// </summary>
        private System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;

        /// <summary>
        /// Set by GetMicrophone for the one-camera, one-screen case; with VideoHasOpened it sends
        /// Switch down the toggle path.
        /// </summary>
        public bool AutoSwitch;
        /// <summary>
        /// When set by the caller, the OK button applies the chosen source to the running stream
        /// through Switch and closes with OK instead of starting a session.
        /// </summary>
        public bool IsSwitch;
        /// <summary>
        /// Marks that a stream has started on the camera entry (index 0) or that a switch has
        /// happened under AutoSwitch, which enables toggling in Switch and the toggle messages in
        /// ShowSwitching.
        /// </summary>
        public bool VideoHasOpened;
        /// <summary>
        /// Changes the source of a running stream in one of two ways. In toggle mode it flips
        /// liveSetting between the single camera and the single screen, pausing the watchdog while
        /// it does so. Otherwise it applies the cbVideo choice when it differs from selectedIndex,
        /// after the video permission check. Both paths kill ffmpeg and let the watchdog tick
        /// relaunch it with the new liveSetting.
        /// </summary>
        public void Switch()
        {
            try
            {
                if (AutoSwitch && VideoHasOpened)
                {
                    if (_FFMpegTimer != null)
                    {
                        // Pausing the watchdog keeps a tick from relaunching ffmpeg while
                        // liveSetting is only partly rewritten.
                        _FFMpegTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    // The flip selects the branch; each branch then writes IsVideo and IsScreen
                    // explicitly.
                    this.liveSetting.IsScreen = !this.liveSetting.IsScreen;
                    if (this.liveSetting.IsScreen)
                    {
                        this.liveSetting.IsVideo = true;
                        this.liveSetting.IsScreen = true;
                        System.Windows.Forms.Screen s = screens[0];
                        this.liveSetting.OffsetX = s.Bounds.Left;
                        this.liveSetting.OffsetY = s.Bounds.Top;
                        this.liveSetting.Width = s.Bounds.Width;
                        this.liveSetting.Heigth = s.Bounds.Height;
                        // Aspect ratio of the main screen, for example 1920 / 1080 = 1.777...
                        this.liveSetting.Ratio = s.Bounds.Width / (float)s.Bounds.Height;
                        // Items[1] is the screen entry in the two-item layout that AutoSwitch
                        // requires.
                        ShowSwitching(this.cbVideo.Items[1].ToString());
                    }
                    else
                    {
                        this.liveSetting.IsVideo = true;
                        this.liveSetting.IsScreen = false;
                        if (videoSource == null)
                        {
                            // Only capabilities are read from this device, so a frame rate of 1 is
                            // enough; _VideoDevices[0] is the single camera.
                            videoSource = new VideoCaptureDevice(_VideoDevices[0].MonikerString);
                            videoSource.DesiredFrameRate = 1;
                        }
                        if (videoSource != null && videoSource.VideoCapabilities.Length != 0)
                        {
                            // The first listed capability sets the ratio, for example 640 x 480
                            // gives 1.333...
                            VideoCapabilities vc = videoSource.VideoCapabilities[0];
                            this.liveSetting.Ratio = (float)vc.FrameSize.Width / vc.FrameSize.Height;
                        }
                        ShowSwitching(this.cbVideo.Items[0].ToString());
                    }

                    Globals.ThisAddIn.LiveStatusMsg(App.LiveStatusCode.SrcSwitched,
                        liveSetting.IsMute ? App.VoiceCode.Mute : App.VoiceCode.NotMute);
                    // Killing ffmpeg and then resuming the timer with due time 0 makes the next
                    // tick find the old process exited and call StartFFmpeg with the updated
                    // liveSetting.
                    this.CloseFFmpeg();
                    if (_FFMpegTimer != null)
                    {
                        _FFMpegTimer.Change(0, 1000);
                    }
                }
                else
                {
                    // Reselecting the source that is already streaming does nothing.
                    if (this.selectedIndex != this.cbVideo.SelectedIndex)
                    {
                        // Without VideoPermit the permission dialog is shown; only a Yes answer
                        // grants it, and any other answer leaves the stream on its current source.
                        if (!Globals.ThisAddIn.VideoPermit)
                        {
                            VideoLivePermissionForm p = new VideoLivePermissionForm();
                            if (p.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                            {
                                Globals.ThisAddIn.VideoPermit = true;
                            }

                            if (!Globals.ThisAddIn.VideoPermit)
                            {
                                return;
                            }
                        }
                        // The preview is stopped, the screen timer and the camera player both,
                        // before the encoder is restarted on the new source.
                        if (this.cbPreview.Checked)
                        {
                            this.screenTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            this.videoSourcePlayer.SignalToStop();
                            this.videoSourcePlayer.WaitForStop();
                        }


                        // Sets the flag so later calls to Switch take the toggle path.
                        if (AutoSwitch)
                        {
                            VideoHasOpened = true;
                        }
                        Globals.ThisAddIn.log(string.Format("index:{0} ItemCount:{1} ScreenCount:{2}", this.cbVideo.SelectedIndex, this.cbVideo.Items.Count, screens.Length));
                        int index = this.cbVideo.SelectedIndex;
                        this.selectedIndex = index;
                        ShowSwitching(this.cbVideo.SelectedValue.ToString());

                        try
                        {
                            Globals.ThisAddIn.log(string.Format("index1:{0} ItemCount1:{1} ScreenCount1:{2}", this.cbVideo.SelectedIndex, this.cbVideo.Items.Count, screens.Length));
                            // Same screen-entry test as GetScreenCapture: an index among the last
                            // screens.Length items maps to screens[index - (Count -
                            // screens.Length)].
                            if (index >= this.cbVideo.Items.Count - screens.Length && Rain.Conf.FuncStatus.ScreenRecording)
                            {
                                this.liveSetting.IsVideo = true;
                                this.liveSetting.IsScreen = true;
                                System.Windows.Forms.Screen s = screens[index - (this.cbVideo.Items.Count - screens.Length)];
                                this.liveSetting.OffsetX = s.Bounds.Left;
                                this.liveSetting.OffsetY = s.Bounds.Top;
                                this.liveSetting.Width = s.Bounds.Width;
                                this.liveSetting.Heigth = s.Bounds.Height;
                                this.liveSetting.Ratio = s.Bounds.Width / (float)s.Bounds.Height;
                            }
                            else if (index != -1)
                            {
                                this.liveSetting.IsVideo = true;
                                this.liveSetting.IsScreen = false;
                                if (videoSource == null)
                                {
                                    videoSource = new VideoCaptureDevice(_VideoDevices[index].MonikerString);
                                    videoSource.DesiredFrameRate = 1;
                                }
                                if (videoSource != null && videoSource.VideoCapabilities.Length != 0)
                                {
                                    VideoCapabilities vc = videoSource.VideoCapabilities[0];
                                    this.liveSetting.Ratio = (float)vc.FrameSize.Width / vc.FrameSize.Height;
                                }
                            }
                            else
                            {
                                this.liveSetting.IsVideo = false;
                                this.liveSetting.IsScreen = false;
                            }

                            Globals.ThisAddIn.LiveStatusMsg(App.LiveStatusCode.SrcSwitched,
                                liveSetting.IsMute ? App.VoiceCode.Mute : App.VoiceCode.NotMute);
                            // The previous watchdog is stopped, so only the new one below watches
                            // the encoder.
                            if (_FFMpegTimer != null)
                            {
                                _FFMpegTimer.Dispose();
                            }
                            this.CloseFFmpeg();
                            // Due time 0 makes the first tick run at once, find the killed process
                            // and relaunch ffmpeg with the new settings; it then checks every
                            // second.
                            _FFMpegTimer = new System.Threading.Timer(CallBack, null, 0, 1000);
                        }
                        catch (Exception ex)
                        {
                            string err = "Start FFmpeg Error:" + ex.ToString();
                            Globals.ThisAddIn.log(err);
                            // Start failures are logged and reported with code 13, the same code
                            // btnOK_Click and StartFFmpeg use.
                            Utils.ReportCollect(err, 13);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Screen preview tick, every 100 ms while preview is on a screen entry. The picture box
        /// width is scaled to keep the capture's shape at the box's height: a 1920 x 1080 capture
        /// in a box 180 high gives 1920 * 180 / 1080 = 320.
        /// </summary>
        private void RefreshScreenPreview(object state)
        {
            var p = GetScreenCapture();
            if (p != null)
            {
                try
                {
                    // The timer runs on a pool thread, so the picture box is changed on the UI
                    // thread, and the replaced capture is disposed there.
                    this.Invoke(new MethodInvoker(() =>
                    {
                        this.pictureBox1.Width = p.Width * this.pictureBox1.Height / p.Height;
                        var old = this.pictureBox1.Image;
                        this.pictureBox1.Image = p;
                        if (old != null)
                        {
                            old.Dispose();
                        }
                    }));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Stream URL from the last successful start_live in btnOK_Click; public for the caller.
        /// </summary>
        public string LiveUrl = string.Empty;
        /// <summary>
        /// Copies the chosen screen's whole bounds into a new bitmap and returns it, or null for
        /// camera entries and on any error. Bounds carry the screen's position on the virtual
        /// desktop, so a secondary display at negative coordinates is captured from the right
        /// place.
        /// </summary>
        private Bitmap GetScreenCapture()
        {
            try
            {
                System.Windows.Forms.Screen s = null;
                // Screen preview only applies when the selection falls in the trailing screen
                // entries. A camera selection returns null, so RefreshScreenPreview leaves the picture box
                // unchanged.
                if (this.cbVideo.SelectedIndex >= this.cbVideo.Items.Count - screens.Length && Rain.Conf.FuncStatus.ScreenRecording)
                {
                    s = screens[this.cbVideo.SelectedIndex - (this.cbVideo.Items.Count - screens.Length)];
                }
                if (s == null)
                {
                    return null;
                }
                var Top = s.Bounds.Top;
                var Left = s.Bounds.Left;
                var Width = s.Bounds.Width;
                var Heigth = s.Bounds.Height;
                Rectangle rec = new Rectangle(Left, Top, Width, Heigth);
                Bitmap bit = new Bitmap(rec.Width, rec.Height);
                using (Graphics g = Graphics.FromImage(bit))
                {
                    g.CopyFromScreen(new Point(Left, Top), new Point(0, 0), rec.Size);
                    g.DrawImage(bit, 0, 0, rec, GraphicsUnit.Pixel);
                }
                // A full-screen bitmap is made every 100 ms, so a collection is forced to keep
                // memory down. RefreshScreenPreview disposes the previous image once it is replaced.
                System.GC.Collect();
                return bit;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Applies a slider move to the icon, the label and the endpoint, and stores it in the
        /// add-in's Volume, which Init restores on the next load and SetCurrentVolume sends to the
        /// encoder.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            int scroll = this.trackBar1.Value;

            SetVolumnImg(scroll);
            this.lblVolume.Text = scroll.ToString();

            SetVolume(scroll);
            Globals.ThisAddIn.Volume = scroll;
        }

        /// <summary>
        /// Takes 0 to 100. On NT 5.1 it sets the mixer to volume * 65535 / 100, so 50 gives 32767
        /// after truncation; elsewhere it sets the endpoint scalar to volume / 100, so 50 gives
        /// 0.5. It does nothing when no mapped microphone is selected, and errors are swallowed.
        /// </summary>
        public void SetVolume(float volumeSize)
        {
            try
            {
                if (_IsXP)
                {
                    InputWaveStreamVolumeControl.MixerState.SetVolume((int)(_MaxVolume * volumeSize / 100F));
                }
                else
                {
                    if (string.IsNullOrEmpty(_SelectedMicrophone) || !_DeviceHash.ContainsKey(_SelectedMicrophone))
                        return;
                    _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.MasterVolumeLevelScalar = volumeSize / 100F;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// The thread of the last mute request; a new request is refused while it is alive.
        /// </summary>
        private Thread muteThread;
        /// <summary>
        /// Mutes the running stream without blocking the caller and always returns true. IsMute is
        /// set before the command is sent, so watchdog status messages and later restarts already
        /// treat the stream as muted even if the encoder never answers. Only when a reply arrives
        /// is MuteOn reported.
        /// </summary>
        public bool SetMute()
        {
            // A mute already in flight is not sent twice; the caller still gets true.
            if (muteThread != null && muteThread.IsAlive)
            {
                return true;
            }

            muteThread = new Thread(() =>
            {
                try
                {
                    this.liveSetting.IsMute = true;
                    // A request socket allows one send followed by one receive, and it is disposed
                    // after each exchange, so every call uses a fresh connection.
                    using (RequestSocket client = new RequestSocket())
                    {
                        client.Connect("tcp://127.0.0.1:52959");
                        client.SendFrame("volume volume 0");
                        // An encoder that does not answer ends the wait, so a later mute sends
                        // again.
                        string message;
                        if (!client.TryReceiveFrameString(TimeSpan.FromSeconds(5), out message))
                        {
                            return;
                        }
                        Globals.ThisAddIn.log(string.Format("SetMute Received {0}", message));
                    }
                    Globals.ThisAddIn.LiveStatusMsg(App.LiveStatusCode.MuteOn, App.VoiceCode.Mute);
                }
                catch
                {

                }

            });
            muteThread.IsBackground = true;
            muteThread.Start();

            return true;
        }

        /// <summary>
        /// Kills every ffmpeg process FFmpeg.GetProcesses returns, in two passes: a process still
        /// listed after the first pass gets a second Kill. Failures are ignored, and nothing here
        /// waits for the processes to exit.
        /// </summary>
        public void CloseFFmpeg()
        {
            var vlive = FFmpeg.GetProcesses();
            if (vlive != null && vlive.Length > 0)
            {
                foreach (var p in vlive)
                {
                    try
                    {
                        // Kills this program's ffmpeg processes only.
                        p.Kill();
                    }
                    catch
                    {

                    }
                }
            }
            vlive = FFmpeg.GetProcesses();
            if (vlive != null && vlive.Length > 0)
            {
                foreach (var p in vlive)
                {
                    try
                    {
                        p.Kill();
                    }
                    catch
                    {

                    }
                }
            }
            Globals.ThisAddIn.log("VideoLiveForm Close FFmpeg");
        }

        /// <summary>
        /// Ends the live session on the server with _LiveID and tears down the encoder when that
        /// succeeds or when close is true. A status of 200 gives 200 / 100 = 2 and tears down; 404
        /// gives 4 and leaves everything running. It returns true only after a teardown, and any
        /// exception leaves _IsOpen as it was.
        /// </summary>
        public bool CloseLive(bool close = false)
        {
            try
            {
                post_object_live postobj = new post_object_live(Globals.ThisAddIn.ActiveUser.UserID,
                Globals.ThisAddIn.ActiveUser.Auth, "1.5", Rain.ResourcesManager.CurrentUsedCultureName,
                Globals.ThisAddIn.ActiveLesson.ID, _LiveID);
                // The request runs on the caller's thread.
                Rain.Data.CallRet callRet = Utils.PostJSON(@"/api/lesson/live/end_live/", postobj);
                // Stays -1 when the request fails, and -1 / 100 is 0, so a failed request tears
                // down only when close is true.
                int status = -1;
                if (callRet.OK)
                {
                    status = Convert.ToInt32(JObject.Parse(callRet.Response)["Status"]);
                }
                //若直播成功关闭，则不检测录屏结果
                if (close || status / 100 == 2)
                {
                    Globals.ThisAddIn.log("Video Close:" + callRet.Response);
                    // Set under the watchdog's lock, so a tick already past its check ends first
                    // and the ffmpeg it started is killed below.
                    lock (this)
                    {
                        this._NormalTerminate = true;
                    }
                    var vlive = FFmpeg.GetProcesses();
                    if (vlive != null && vlive.Length > 0)
                    {
                        foreach (var p in vlive)
                        {
                            try
                            {
                                p.Kill();
                            }
                            catch
                            {

                            }
                        }
                    }
                    // Processes named VideoLive are killed as well as the ffmpeg ones.
                    vlive = System.Diagnostics.Process.GetProcessesByName("VideoLive");
                    foreach (var p in vlive)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {

                        }
                    }
                    try
                    {
                        // The Pic folder in the log directory is the one CallBack counts files in;
                        // it is emptied so the next session starts from zero.
                        string picdir = System.IO.Path.Combine(RainUtils.Utils.GetLogDirectory(), "Pic");
                        try
                        {
                            if (System.IO.Directory.Exists(picdir))
                                System.IO.Directory.Delete(picdir, true);
                        }
                        catch
                        {
                            // A second delete attempt is made when the first one throws.
                            try
                            {
                                if (System.IO.Directory.Exists(picdir))
                                    System.IO.Directory.Delete(picdir, true);
                            }
                            catch
                            {

                            }
                        }
                        // Waits until the folder is gone, at most 2000 ms in 50 ms steps, so
                        // CreateDirectory below makes a fresh empty folder.
                        int time = 0;
                        while (System.IO.Directory.Exists(picdir))
                        {
                            System.Threading.Thread.Sleep(50);
                            time += 50;
                            if (time >= 2000)
                            {
                                break;
                            }
                        }
                        System.IO.Directory.CreateDirectory(picdir);
                    }
                    catch
                    {

                    }

                    this._IsOpen = false;
                    CloseTimer();
                }
            }
            catch
            {

            }
            return !this._IsOpen;
        }

        /// <summary>
        /// The encoder watchdog: btnOK_Click creates it with a ten-second first tick, Switch with
        /// an immediate one; CallBack runs once a second.
        /// </summary>
        private System.Threading.Timer _FFMpegTimer;
        /// <summary>
        /// Stops and disposes the watchdog; the field keeps its reference.
        /// </summary>
        public void CloseTimer()
        {
            if (_FFMpegTimer != null)
            {
                _FFMpegTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _FFMpegTimer.Dispose();
            }
        }

        /// <summary>
        /// Resumes a paused watchdog with an immediate first tick.
        /// </summary>
        public void StartTimer()
        {
            if (_FFMpegTimer != null)
            {
                _FFMpegTimer.Change(0, 1000);
            }
        }

        /// <summary>
        /// On a new microphone choice the endpoint mapped to it is unmuted and level capture
        /// restarts; the combo index is passed as the wave-in device number.
        /// </summary>
        private void cbMicrophone_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbMicrophone.SelectedIndex == -1)
                return;
            this._SelectedMicrophone = cbMicrophone.SelectedValue.ToString();
            var device = this.GetDevice();
            if (device != null)
            {
                device.AudioEndpointVolume.Mute = false;
            }

            WaveIn(cbMicrophone.SelectedIndex);
        }

        WaveInEvent _WaveIn;
        /// <summary>
        /// Returns the endpoint mapped to the selected name, or null when there is none; a missing
        /// or null key throws and is caught.
        /// </summary>
        private MMDevice GetDevice()
        {
            try
            {
                return _DeviceHash[_SelectedMicrophone];
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Loopback buffer; non-null only while cbOutput is checked, so captured samples are copied
        /// into it only then.
        /// </summary>
        BufferedWaveProvider bwp;
        /// <summary>
        /// Replaces any running capture: the old one is unhooked, stopped and disposed first so
        /// only one device feeds the level bars.
        /// </summary>
        private void WaveIn(int deviceNumber)
        {
            try
            {
                if (_WaveIn != null)
                {
                    _WaveIn.DataAvailable -= new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
                    _WaveIn.StopRecording();
                    _WaveIn.Dispose();
                }

                _WaveIn = new WaveInEvent();
                // 8 kHz, 16-bit, mono: each sample is two bytes, which the level loop in
                // waveIn_DataAvailable relies on.
                _WaveIn.WaveFormat = new WaveFormat(8000, 16, 1);
                _WaveIn.DeviceNumber = deviceNumber;
                _WaveIn.StartRecording();
                _WaveIn.DataAvailable += new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Turns each captured buffer into a 0 to 100 level for inputBar and feeds the loopback.
        /// NAudio raises this on a capture thread, so it calls itself on the UI thread with Invoke
        /// and returns.
        /// </summary>
        private void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        this.waveIn_DataAvailable(sender, e);
                    }));
                    return;
                }
                // With the slider at 0 the bar shows empty and no samples reach the loopback.
                if (trackBar1.Value == 0)
                {
                    this.inputBar.Repaint(0, 8, true);
                    return;
                }
                if (bwp != null)
                    bwp.AddSamples(e.Buffer, 0, e.BytesRecorded);
                int maxSample = 32767;
                short db = 0;
                var sum = 0;
                // Sums absolute sample values. -32768 is counted as 32767 because Math.Abs on
                // short.MinValue throws an OverflowException.
                for (var i = 0; i < e.BytesRecorded; i += 2)
                {
                    byte[] a = new byte[] { e.Buffer[i], e.Buffer[i + 1] };
                    if (BitConverter.ToInt16(a, 0) == -32768)
                    {
                        sum += 32767;
                    }
                    else
                    {
                        sum += Math.Abs(BitConverter.ToInt16(a, 0));
                    }
                }
                // Mean amplitude as a percentage of full scale, times 5. For 1600 bytes (800
                // samples) averaging 3277: 2,621,600 * 500 / (800 * 32767) = 50. An average of one
                // fifth of full scale or more reaches 100.
                db = (short)(((sum * 500.0) / (e.BytesRecorded / 2 * maxSample)));
                if (db >= 100)
                    db = 100;

                this.inputBar.Repaint(db, 8, true);

                if (bwp != null)
                {
                    // The output bar is animated, not measured: a random 0 to 99 scaled by the
                    // input level, so level 50 draws between 0 and 49.
                    if (SoundDevice.IsSoundCardInstalled())
                    {
                        double p = (db * 1.0) / 100;
                        int t = new Random().Next(0, 100);
                        this.outputBar.Repaint((int)(t * p), 8, false);
                    }
                }
            }
            catch
            {

            }
        }
        WaveOut _WaveOut;
        /// <summary>
        /// Starts loopback: a fresh buffer in the capture format, so played bytes match what is
        /// recorded, played through a new WaveOut. It needs a running capture, because the format
        /// is read from _WaveIn.
        /// </summary>
        private void WaveOut()
        {
            if (_WaveOut != null)
            {
                _WaveOut.Stop();
                _WaveOut.Dispose();
            }

            if (bwp != null)
                bwp.ClearBuffer();
            bwp = new BufferedWaveProvider(_WaveIn.WaveFormat);
            // When full, the buffer drops new samples instead of throwing, so loopback delay stays
            // bounded if playback falls behind.
            bwp.DiscardOnBufferOverflow = true;
            _WaveOut = new WaveOut();
            _WaveOut.Init(bwp);
            _WaveOut.Play();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Releases the culture handler and the audio and video devices when the dialog
            // closes. It calls the private parameterless Dispose, not the Form one.
            Rain.ResourcesManager.CultureChanged -= new EventHandler(ResourcesManager_CultureChanged);
            // The base handlers run before the devices are released.
            base.OnClosing(e);
            Dispose();
        }

        /// <summary>
        /// Releases the capture, loopback, screen preview timer and camera player, each step after
        /// a null check. The encoder and its watchdog are left running, so a stream started from
        /// this dialog continues after it closes.
        /// </summary>
        private void Dispose()
        {
            try
            {
                if (_WaveIn != null)
                {
                    _WaveIn.DataAvailable -= new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
                    _WaveIn.StopRecording();
                    _WaveIn.Dispose();
                }
                if (_WaveOut != null)
                {
                    _WaveOut.Stop();
                    _WaveOut.Dispose();
                }
                if (bwp != null)
                    bwp.ClearBuffer();
                this.screenTimer.Change(Timeout.Infinite, Timeout.Infinite);
                videoSourcePlayer.SignalToStop();
                videoSourcePlayer.WaitForStop();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Asks the server whether this lesson may stream from this machine and returns 0, 1 or 2.
        /// A refusal opens _PermissionForm, non-modal and topmost, with the server's message. A
        /// non-2xx status copies NoPermissionMessage into the ref parameter when present. A failed
        /// request or any exception shows a retry message and returns 0.
        /// </summary>
        public int CheckPermission(ref string noPermissionMessage)
        {
            //ret: 0登陆失败，1允许直播，2主教师直播中禁止其他班级设备直播
            int ret = 0;
            Rain.Data.CallRet ca = null;
            try
            {
                bool hasDevice = false;
                _BoardIdentity = PotServer.GetConnectedPotDevices(out hasDevice);
                post_object_check postData = new post_object_check(Globals.ThisAddIn.ActiveUser.UserID,
                Globals.ThisAddIn.ActiveUser.Auth, "1.5", Rain.ResourcesManager.CurrentUsedCultureName,
                Globals.ThisAddIn.ActiveLesson.ID, 2, _BoardIdentity);
                JObject logData = JObject.FromObject(postData);
                // Only the logged copy is masked; JObject.FromObject builds a separate tree, so
                // postData still carries the real auth.
                logData["auth"] = "***";
                Globals.ThisAddIn.log(string.Format("Check permission request:{0}",
                    logData.ToString(Formatting.None)));
                ca = Utils.PostJSON(@"/api/lesson/pc_check_permission", postData);
                if (ca.OK)
                {
                    JObject obj = JObject.Parse(ca.Response);
                    int status = Convert.ToInt32(obj["Status"]);
                    // Data is parsed again from its string form; a response without Data throws
                    // here and returns 0 through the catch.
                    obj = JObject.Parse(obj["Data"].ToString());
                    // Any 2xx status counts as success, for example 200 / 100 = 2.
                    if (status / 100 == 2)
                    {
                        bool allowLive = (bool)obj["HasPermission"];
                        //本班级允许直播
                        if (allowLive)
                        {
                            ret = 1;
                        }
                        else
                        {
                            //其他班级禁止直播
                            ret = 2;
                            this._PermissionForm.StartPosition = FormStartPosition.CenterScreen;
                            this._PermissionForm.TopMost = true;
                            this._PermissionForm.Show();
                            _PermissionForm.SetText((string)obj["NoPermissionMessage"]);
                        }
                    }
                    else if (obj.ContainsKey("NoPermissionMessage"))
                    {
                        noPermissionMessage = (string)obj["NoPermissionMessage"];
                    }
                }
                else
                {
                    // The error box is shown through the add-in's dispatcher.
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                                RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }));
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log(string.Format("Check permission error:{0}", ex.ToString()));
                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                            RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }));
            }
            //仅在无权限和权限不确定的情况下上传日志，确定允许才不上传
            if (ret == 0 || ret == 2)
                Globals.ThisAddIn.log(string.Format("Check permission response:{0}",
                    Newtonsoft.Json.JsonConvert.SerializeObject(ca)));
            return ret;
        }
        #region post and get object
        /// <summary>
        /// Session id from start_live; sent to end_live by CloseLive; -1 until a start succeeds.
        /// </summary>
        private int _LiveID = -1;

        /// <summary>
        /// Request bodies for the lesson API; Newtonsoft uses the field names as JSON keys, so
        /// renaming a field changes what the server receives.
        /// </summary>
        private class post_object
        {

            public post_object(int uid, string auth,
                string version, string lang, int lesson_id)
            {
                this.uid = uid;
                this.auth = auth;
                this.client_version = version;
                this.lessonid = lesson_id;
                this.language = lang;
            }

            public int uid;
            public string auth;
            public string client_version;
            public int lessonid;

            public string language;
        }

        /// <summary>
        /// Permission check body; Type is 2 at every call site shown.
        /// </summary>
        private class post_object_check
        {
            public post_object_check(int uid, string auth,
                string version, string lang, int lesson_id, int type, string[] board_identity)
            {
                this.uid = uid;
                this.auth = auth;
                this.client_version = version;
                this.lessonid = lesson_id;
                this.language = lang;
                this.Type = type;
                this.BoardIdentity = board_identity;
            }

            public int uid;
            public string auth;
            public string client_version;
            public int lessonid;

            public string language;
            public int Type;
            public string[] BoardIdentity;
        }

        /// <summary>
        /// End-live body; unlike the other bodies it sends lesson_id instead of lessonid, and adds
        /// live_id.
        /// </summary>
        private class post_object_live
        {

            public post_object_live(int uid, string auth,
                string version, string lang, int lesson_id, int live_id)
            {
                this.uid = uid;
                this.auth = auth;
                this.client_version = version;
                this.live_id = live_id;
                this.lesson_id = lesson_id;
                this.language = lang;
            }

            public int uid;
            public string auth;
            public string client_version;
            public int live_id;
            public int lesson_id;

            public string language;
        }

        /// <summary>
        /// Start-live body for the local stream, carrying the connected board identities.
        /// </summary>
        private class post_object_live_real : post_object
        {

            public post_object_live_real(int uid, string auth,
                string version, string lang, int lesson_id, int type, string[] board_identity)
                : base(uid, auth, version, lang, lesson_id)
            {
                this.Type = type;
                this.BoardIdentity = board_identity;
            }

            public int Type;
            public string[] BoardIdentity;
        }

        /// <summary>
        /// Start-live body for an external stream, which adds the address entered by the user.
        /// </summary>
        private class post_object_live_external : post_object_live_real
        {
            public post_object_live_external(int uid, string auth,
                string version, string lang, int lesson_id, int type, string[] board_identity, string url)
                : base(uid, auth, version, lang, lesson_id, type, board_identity)
            {
                this.LiveUrl = url;
            }

            public string LiveUrl;
        }
        #endregion

        /// <summary>
        /// Confirms the dialog in one of three modes: a source switch, applying new devices in
        /// setting mode, or starting a new session. A new session waits for start_live, copies the
        /// server's resolution, rate and fps into liveSetting along with the chosen source,
        /// launches ffmpeg on a background thread and closes with Yes. Server errors and a missing
        /// stream URL return with the dialog still open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Switch mode applies the selection to the running stream and closes with OK.
            if (IsSwitch)
            {
                this.Switch();
                this.DialogResult = DialogResult.OK;
                return;
            }

            // A speed test in progress must be stopped first; Cancel in the confirmation dialog
            // aborts the click.
            if (PerformanceEvaluatorHelper.Running)
            {
                Form stopSpeedTest = new StopSpeedTestForm();
                stopSpeedTest.StartPosition = FormStartPosition.CenterParent;
                if (stopSpeedTest.ShowDialog(this) == DialogResult.Cancel)
                {
                    return;
                }
            }

            // Machine information is reported with code 12 on a background thread so the click
            // does not wait for it.
            new Thread(() =>
            {
                if (!string.IsNullOrEmpty(MachineInfo.MachineInfoStr))
                {
                    Utils.ReportCollect(MachineInfo.MachineInfoStr, 12);
                }
            })
            { IsBackground = true }.Start();

            if (_LiveSetting)
            {
                // The encoder restarts only when a device differs from the baseline taken in
                // GetMicrophone; otherwise the dialog just closes with OK.
                if (selectedMicrophone != _SelectedMicrophone || selectedVideo != _SeletedVideo)
                {
                    this.CloseFFmpeg();
                    this.StartFFmpeg();
                }
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            else
            {
                // Both a microphone and a video source must exist; the placeholder entries never
                // count.
                if (!this._HasMicrophone || !this._HasVideo)
                {
                    MessageBox.Show(this, RainData.Properties.Resources.startliveerror, RainData.Properties.Resources.String_GENERAL_PROMPT);
                    return;
                }
                try
                {
                    // Camera choices need VideoPermit, screen entries do not; refusing permission
                    // ends the click.
                    if (this.cbVideo.SelectedIndex < this.cbVideo.Items.Count - screens.Length || !Rain.Conf.FuncStatus.ScreenRecording)
                    {
                        if (!Globals.ThisAddIn.VideoPermit)
                        {
                            VideoLivePermissionForm p = new VideoLivePermissionForm();
                            if (p.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                            {
                                Globals.ThisAddIn.VideoPermit = true;
                            }
                            if (!Globals.ThisAddIn.VideoPermit)
                            {
                                return;
                            }
                        }
                    }
                }
                catch
                {

                }

                Rain.Data.CallRet ca = null;
                bool open = false;
                bool previewStopped = false;
                try
                {
                    bool hasDevice = false;
                    _BoardIdentity = PotServer.GetConnectedPotDevices(out hasDevice);

                    var postObj = new post_object_live_real(Globals.ThisAddIn.ActiveUser.UserID,
                      Globals.ThisAddIn.ActiveUser.Auth, "1.5", Rain.ResourcesManager.CurrentUsedCultureName,
                      Globals.ThisAddIn.ActiveLesson.ID, 2, _BoardIdentity);
                    (new Thread(() =>
                    {
                        try
                        {
                            ca = Utils.PostJSON(@"/api/lesson/live/start_live/", postObj);
                        }
                        catch
                        {

                        }
                    })
                    { IsBackground = true }).Start();
                    while (ca == null)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    if (ca != null && ca.OK)
                    {
                        RainClassroom.Live.StartLiveRet jres = JsonConvert.DeserializeObject<RainClassroom.Live.StartLiveRet>(ca.Response);

                        if (jres.OK && jres.Data != null)
                        {
                            var startLive = jres.Data.live_urls;
                            this._LiveID = jres.Data.live_id;
                            this._StartLive = startLive;
                            if (!string.IsNullOrEmpty(startLive))
                            {
                                this.LiveUrl = startLive;
                                Globals.ThisAddIn.log("LiveUrl：" + startLive);
                                // Waits for the NT 5.1 script started by HandleXP; elsewhere
                                // _Completed is already true and the loop is skipped.
                                while (!this._Completed)
                                {
                                    System.Threading.Thread.Sleep(50);
                                }
                                // The preview is stopped before the encoder starts; previewStopped
                                // lets the catch below restart the camera preview on failure.
                                if (this.cbPreview.Checked)
                                {
                                    this.screenTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                    this.videoSourcePlayer.SignalToStop();
                                    this.videoSourcePlayer.WaitForStop();
                                    previewStopped = true;
                                }
                                ShowLiveInitiating();
                                Globals.ThisAddIn.log(string.Format("index:{0} ItemCount:{1} ScreenCount:{2}", this.cbVideo.SelectedIndex, this.cbVideo.Items.Count, screens.Length));
                                Globals.ThisAddIn.log("Resolution:" + jres.Data.config.resolution);
                                // An empty resolution defaults to 1280; otherwise it is parsed as
                                // a double and truncated, so "720" gives 720, and text that is not
                                // a number throws into the catch below.
                                double res = string.IsNullOrEmpty(jres.Data.config.resolution) ? 1280 : double.Parse(jres.Data.config.resolution);
                                this.liveSetting.Resolution = (int)res;
                                
                                // Empty rate and fps default to "1200k" and "5".
                                this.liveSetting.Rate = string.IsNullOrEmpty(jres.Data.config.rate) ? "1200k" : jres.Data.config.rate;
                                this.liveSetting.fps = string.IsNullOrEmpty(jres.Data.config.fps) ? "5" : jres.Data.config.fps;
                                int index = this.cbVideo.SelectedIndex;
                                this.selectedIndex = index;
                                // Index 0 is the camera entry in the two-item AutoSwitch layout,
                                // so only starting on it enables later toggling.
                                if (index == 0)
                                {
                                    VideoHasOpened = true;
                                }
                                else
                                {
                                    VideoHasOpened = false;
                                }
                                // Same screen-entry mapping as Switch and GetScreenCapture.
                                if (index >= this.cbVideo.Items.Count - screens.Length && Rain.Conf.FuncStatus.ScreenRecording)
                                {
                                    this.liveSetting.IsVideo = true;
                                    this.liveSetting.IsScreen = true;
                                    System.Windows.Forms.Screen s = screens[index - (this.cbVideo.Items.Count - screens.Length)];
                                    this.liveSetting.OffsetX = s.Bounds.Left;
                                    this.liveSetting.OffsetY = s.Bounds.Top;
                                    this.liveSetting.Width = s.Bounds.Width;
                                    this.liveSetting.Heigth = s.Bounds.Height;
                                    this.liveSetting.Ratio = s.Bounds.Width / (float)s.Bounds.Height;
                                }
                                else if (index != -1)
                                {
                                    this.liveSetting.IsVideo = true;
                                    this.liveSetting.IsScreen = false;
                                    if (videoSource == null)
                                    {
                                        videoSource = new VideoCaptureDevice(_VideoDevices[index].MonikerString);
                                        videoSource.DesiredFrameRate = 1;
                                    }
                                    if (videoSource != null && videoSource.VideoCapabilities.Length != 0)
                                    {
                                        VideoCapabilities vc = videoSource.VideoCapabilities[0];
                                        this.liveSetting.Ratio = (float)vc.FrameSize.Width / vc.FrameSize.Height;
                                    }
                                }
                                else
                                {
                                    this.liveSetting.IsVideo = false;
                                    this.liveSetting.IsScreen = false;
                                }
                                (new Thread(() =>
                                {
                                    try
                                    {
                                        Globals.ThisAddIn.log(string.Format("index1:{0} ItemCount1:{1} ScreenCount1:{2}", this.cbVideo.SelectedIndex, this.cbVideo.Items.Count, screens.Length));
                                        // The video device name is passed only with VideoPermit;
                                        // without it null is passed for video.
                                        FFmpeg.Create().WithSource("Directshow").WithDest(startLive).Push(
                                          Globals.ThisAddIn.VideoPermit ? this._SeletedVideo : null,
                                          this._SelectedMicrophone, liveSetting);
                                        this._FFMpegTimer = new System.Threading.Timer(CallBack, null, 10000, 1000);
                                        open = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        string err = "Start FFmpeg Error:" + ex.ToString();
                                        Globals.ThisAddIn.log(err);
                                        Utils.ReportCollect(err, 13);
                                    }
                                })
                                { IsBackground = true }).Start();
                            }
                            else
                            {
                                // Without a stream URL no encoder is launched, so the dialog stays
                                // open.
                                return;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(jres.Msg))
                            {
                                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBoxManager.Show_InvokeRequired(jres.Msg, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }));
                            }
                            return;
                        }
                    }
                    else
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }));
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A failure after the preview was stopped brings the camera preview back
                    // before the error is shown.
                    if (previewStopped)
                    {
                        CameraPreview();
                    }
                    Globals.ThisAddIn.log(string.Format("Start live error,Exception:{0},Json:{1}", ex.ToString(), Newtonsoft.Json.JsonConvert.SerializeObject(ca)));
                    MessageBox.Show(this, RainData.Properties.Resources.startliveerror + string.Format(":{0}", ex.Message), RainData.Properties.Resources.String_GENERAL_PROMPT);
                    return;
                }

                // DeviceMoniker is set only for a camera choice with VideoPermit and screen
                // recording off, in which case every index is a camera index.
                if (Globals.ThisAddIn.VideoPermit)
                {
                    if (this.cbVideo.SelectedIndex != -1)
                    {
                        if (!Rain.Conf.FuncStatus.ScreenRecording)
                        {
                            this.DeviceMoniker = _VideoDevices[
                                        (this.cbVideo.SelectedIndex)].MonikerString;
                        }
                    }
                }
                // Yes tells the caller that a session was started and the encoder launched.
                this.DialogResult = System.Windows.Forms.DialogResult.Yes;
            }
        }

        /// <summary>
        /// Moniker of the chosen camera, set by btnOK_Click; empty when a screen was chosen or
        /// permission is missing.
        /// </summary>
        public string DeviceMoniker = string.Empty;
        /// <summary>
        /// Watchdog tick. Synchronized on an instance method locks this, the same lock CloseLive
        /// takes, so ticks never overlap. Each tick finds the encoder process and restarts it when
        /// missing, reporting NoStream. When more than 3000 files are in the Pic folder it kills
        /// the encoder and stops the timer for good. Otherwise the first healthy tick after a
        /// restart reports Normal once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void CallBack(object state)
        {
            if (this._NormalTerminate)
            {
                return;
            }
            if (this._FFMpegProc == null)
            {
                // The encoder is tracked by process name, so the first of this program's ffmpeg
                // processes is taken as ours.
                var vlive = FFmpeg.GetProcesses();
                if (vlive != null && vlive.Length > 0)
                {
                    this._FFMpegProc = vlive[0];
                }
            }

            // A missing or exited process resets normalLiveNotify so the next healthy tick reports
            // Normal again.
            if (this._FFMpegProc == null || this._FFMpegProc.HasExited)
            {
                normalLiveNotify = false;
                Globals.ThisAddIn.LiveStatusMsg(App.LiveStatusCode.NoStream,
                    liveSetting.IsMute ? App.VoiceCode.Mute : App.VoiceCode.NotMute);
                // StartFFmpeg clears _FFMpegProc, so the next tick looks the new process up by
                // name.
                StartFFmpeg();
            }
            else
            {
                try
                {
                    DirectoryInfo f = new DirectoryInfo(System.IO.Path.Combine(RainUtils.Utils.GetLogDirectory(), "Pic"));
                    FileInfo[] picFiles = f.GetFiles();
                    // At 3001 files or more the encoder is killed and the watchdog disposed, so
                    // nothing restarts it after this.
                    if (picFiles.Length > 3000)
                    {
                        this._FFMpegProc.Kill();
                        CloseTimer();
                    }
                    else
                    {
                        if (!normalLiveNotify)
                        {
                            normalLiveNotify = true;
                            Globals.ThisAddIn.LiveStatusMsg(App.LiveStatusCode.Normal,
                                liveSetting.IsMute ? App.VoiceCode.Mute : App.VoiceCode.NotMute);
                        }
                    }
                }
                catch
                {

                }
            }

        }
        /// <summary>
        /// Encoder process found by the watchdog; cleared on each StartFFmpeg so it is looked up
        /// again.
        /// </summary>
        System.Diagnostics.Process _FFMpegProc;
        /// <summary>
        /// True once Normal has been reported for the current encoder run, so it is sent once per
        /// run and not every second.
        /// </summary>
        bool normalLiveNotify = false;
        /// <summary>
        /// Launches a push to _StartLive with the current liveSetting and device names, the same
        /// call btnOK_Click makes; it does nothing before a session URL exists. Errors are logged
        /// and reported with code 13.
        /// </summary>
        private void StartFFmpeg()
        {
            try
            {
                if (!string.IsNullOrEmpty(this._StartLive))
                {
                    FFmpeg.Create().WithSource("Directshow").WithDest(this._StartLive).Push(
                    Globals.ThisAddIn.VideoPermit ? this._SeletedVideo : null, this._SelectedMicrophone,
                    liveSetting);
                    this._FFMpegProc = null;
                    Globals.ThisAddIn.log("VideoLiveForm Start FFmpeg");
                }
            }
            catch (Exception ex)
            {
                string err = "Start FFmpeg Error:" + ex.ToString();
                Globals.ThisAddIn.log(err);
                Utils.ReportCollect(err, 13);
            }
        }

        /// <summary>
        /// Shows the source-change prompt: switch2 for a screen and switch3 for a camera, with the
        /// entry name inserted. In toggle mode the choice follows liveSetting.IsScreen; otherwise
        /// it follows selectedIndex, and with -1 the message stays empty and is still shown.
        /// </summary>
        private void ShowSwitching(string name)
        {
            try
            {
                string msg = string.Empty;
                if (AutoSwitch && VideoHasOpened)
                {
                    if (this.liveSetting.IsScreen)
                    {
                        msg = string.Format(RainData.Properties.Resources.switch2, name);
                    }
                    else
                    {
                        msg = string.Format(RainData.Properties.Resources.switch3, name);
                    }
                }
                else
                {
                    if (selectedIndex >= this.cbVideo.Items.Count - screens.Length && Rain.Conf.FuncStatus.ScreenRecording)
                    {
                        msg = string.Format(RainData.Properties.Resources.switch2, name);
                    }
                    else if (selectedIndex != -1)
                    {
                        msg = string.Format(RainData.Properties.Resources.switch3, name);
                    }
                }

                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() =>
                    {
                        try
                        {
                            Globals.ThisAddIn.ShowPromptWin(msg);
                        }
                        catch
                        {
                        }
                    }));
                }
                else
                {
                    Globals.ThisAddIn.ShowPromptWin(msg);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the poor-network prompt, on the UI thread when called from another thread.
        /// </summary>
        private void ShowNetNotGoodForLive()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() =>
                    {
                        try
                        {
                            Globals.ThisAddIn.ShowPromptWin(RainData.Properties.Resources.String_MESSAGEWINDOW_NETNOTGOODFORLIVE_TEXT);
                        }
                        catch
                        {
                        }
                    }));
                }
                else
                {
                    Globals.ThisAddIn.ShowPromptWin(RainData.Properties.Resources.String_MESSAGEWINDOW_NETNOTGOODFORLIVE_TEXT);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the live-initiating prompt, on the UI thread when called from another thread.
        /// </summary>
        private void ShowLiveInitiating()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(() =>
                    {
                        try
                        {
                            Globals.ThisAddIn.ShowPromptWin(RainData.Properties.Resources.String_Live_Initiating);
                        }
                        catch
                        {
                        }
                    }));
                }
                else
                {
                    Globals.ThisAddIn.ShowPromptWin(RainData.Properties.Resources.String_Live_Initiating);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The thread of the last unmute request; a new one is refused while it is alive.
        /// </summary>
        private System.Threading.Thread volumeThread;
        /// <summary>
        /// Counterpart of SetMute: clears IsMute, then sends the stored volume scaled by 0.02, so
        /// 50 sends "volume volume 1" and 75 sends 1.5. It always returns true; MuteOn with NotMute
        /// is reported only after a reply within five seconds.
        /// </summary>
        public bool SetCurrentVolume()
        {
            if(volumeThread!=null&&volumeThread.IsAlive)
            {
                return true;
            }
            volumeThread = new Thread(() =>
            {
                try
                {
                    this.liveSetting.IsMute = false;
                    using (RequestSocket client = new RequestSocket())
                    {
                        client.Connect("tcp://127.0.0.1:52959");
                        client.SendFrame(string.Format("volume volume {0}",
                            Globals.ThisAddIn.Volume * 0.02));
                        string message;
                        if (!client.TryReceiveFrameString(TimeSpan.FromSeconds(5), out message))
                        {
                            return;
                        }
                        Globals.ThisAddIn.log(string.Format("SetVolume Received {0}", message));
                    }
                    Globals.ThisAddIn.LiveStatusMsg(App.LiveStatusCode.MuteOn, App.VoiceCode.NotMute);
                }
                catch
                {

                }

            });
            volumeThread.IsBackground = true;
            volumeThread.Start();

            return true;
        }

        /// <summary>
        /// Turns microphone loopback on or off; with no microphone selected it does nothing.
        /// Turning it off also sets bwp to null, so waveIn_DataAvailable stops feeding it, and
        /// empties the output bar.
        /// </summary>
        private void cbOutput_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cbMicrophone.SelectedIndex == -1)
                return;
            try
            {
                if (this.cbOutput.Checked)
                {
                    this.WaveOut();

                }
                else
                {
                    if (_WaveOut != null)
                    {
                        _WaveOut.Stop();
                        _WaveOut.Dispose();
                    }

                    if (bwp != null)
                        bwp.ClearBuffer();
                    bwp = null;
                    this.outputBar.Repaint(0, 8, false);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// One-pass kill of the ffmpeg processes, used before a preview takes over the source.
        /// </summary>
        private void KillFFmpeg()
        {
            var vlive = FFmpeg.GetProcesses();
            if (vlive != null && vlive.Length > 0)
            {
                foreach (var p in vlive)
                {
                    try
                    {
                        p.Kill();
                    }
                    catch
                    {

                    }
                }
            }
        }
        
        /// <summary>
        /// Checking the box kills any encoder, asks for video permission when a camera entry is
        /// chosen, then shows either the screen capture every 100 ms or the camera player.
        /// Unchecking hides both and shows the placeholder panel.
        /// </summary>
        private void cbPreview_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.cbPreview.Checked)
                {
                    KillFFmpeg();
                    if (!Globals.ThisAddIn.VideoPermit)
                    {
                        if (!Rain.Conf.FuncStatus.ScreenRecording || (Rain.Conf.FuncStatus.ScreenRecording && this.cbVideo.SelectedIndex < this.cbVideo.Items.Count - screens.Length))
                        {
                            VideoLivePermissionForm p = new VideoLivePermissionForm();
                            if (p.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                            {
                                Globals.ThisAddIn.VideoPermit = true;
                            }
                            else
                            {
                                // Unchecking here raises CheckedChanged again and runs the else
                                // branch; back in this call, neither branch below matches without
                                // permission on a camera entry, so nothing is started.
                                this.cbPreview.Checked = false;
                            }
                        }
                    }
                    if (Globals.ThisAddIn.VideoPermit || Rain.Conf.FuncStatus.ScreenRecording)
                    {
                        if (this.cbVideo.SelectedIndex >= this.cbVideo.Items.Count - screens.Length && Rain.Conf.FuncStatus.ScreenRecording)
                        {
                            this.pictureBox1.Visible = true;
                            this.screenTimer.Change(0, 100);

                            this.pbVideo1.Visible = false;
                            this.videoSourcePlayer.Visible = false;
                            this.panel2.Visible = false;
                            this.videoSourcePlayer.SignalToStop();
                            this.videoSourcePlayer.WaitForStop();
                        }
                        else if (Globals.ThisAddIn.VideoPermit)
                        {
                            this.pictureBox1.Visible = false;
                            this.screenTimer.Change(Timeout.Infinite, Timeout.Infinite);
                            this.pbVideo1.Visible = true;
                            this.videoSourcePlayer.Visible = true;
                            this.panel2.Visible = false;
                            this.CameraPreview();
                            // pbVideo1 is only visible while the camera player is being started.
                            this.pbVideo1.Visible = false;
                        }
                    }
                    
                }
                else
                {
                    this.pictureBox1.Visible = false;
                    this.panel2.Visible = true;
                    this.screenTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this.videoSourcePlayer.SignalToStop();
                    this.videoSourcePlayer.WaitForStop();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens the chosen camera for preview and widens the player to the shape of its widest
        /// capability: 1280 x 720 at a player height of 180 gives 320. The index must be a camera
        /// index, because it indexes _VideoDevices directly.
        /// </summary>
        private void CameraPreview()
        {
            videoSource = new VideoCaptureDevice(_VideoDevices[cbVideo.SelectedIndex].MonikerString);
            videoSource.DesiredFrameRate = 1;
            if (videoSource.VideoCapabilities.Length != 0)
            {
                VideoCapabilities vc = videoSource.VideoCapabilities.OrderBy(c => c.FrameSize.Width).Last();
                videoSourcePlayer.Width = vc.FrameSize.Width * videoSourcePlayer.Height / vc.FrameSize.Height;
            }
            videoSourcePlayer.VideoSource = videoSource;
            videoSourcePlayer.Start();
            videoSourcePlayer.PlayingFinished += VideoSourcePlayer_PlayingFinished;
        }

        /// <summary>
        /// When the camera stops for any reason, the player is hidden and the placeholder panel
        /// shown again.
        /// </summary>
        private void VideoSourcePlayer_PlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            videoSourcePlayer.Visible = false;
            panel2.Visible = true;
        }

        /// <summary>
        /// Records the new video name and drops the cached camera; with preview on, it moves the
        /// preview to the new source, asking for permission first for a camera entry.
        /// </summary>
        private void cbVideo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbVideo.SelectedIndex == -1)
                return;
            this._SeletedVideo = cbVideo.SelectedValue.ToString();
            // The cached camera belongs to the previous choice; the next start or switch opens
            // the chosen one.
            videoSource = null;
            try
            {
                if (this.cbPreview.Checked)
                {
                    if (cbVideo.SelectedIndex >= cbVideo.Items.Count - screens.Length && Rain.Conf.FuncStatus.ScreenRecording)
                    {
                        this.videoSourcePlayer.SignalToStop();
                        this.videoSourcePlayer.WaitForStop();
                        this.pictureBox1.Visible = true;
                        this.screenTimer.Change(0, 100);
                        this.pbVideo1.Visible = false;
                        this.videoSourcePlayer.Visible = false;
                        this.panel2.Visible = false;
                    }
                    else
                    {
                        try
                        {
                            if (!Globals.ThisAddIn.VideoPermit)
                            {
                                VideoLivePermissionForm p = new VideoLivePermissionForm();
                                if (p.ShowDialog() == System.Windows.Forms.DialogResult.Yes)
                                {
                                    Globals.ThisAddIn.VideoPermit = true;
                                }
                            }
                        }
                        catch
                        {

                        }
                        // A refused permission turns preview off and shows the placeholder,
                        // leaving the name recorded.
                        if (!Globals.ThisAddIn.VideoPermit)
                        {
                            this.panel2.Visible = true;
                            this.pictureBox1.Visible = false;
                            cbPreview.Checked = false;
                            return;
                        }
                        // The encoder and any screen preview are stopped before the camera player
                        // is started on the new device.
                        this.KillFFmpeg();
                        this.pictureBox1.Visible = false;
                        this.screenTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        this.videoSourcePlayer.SignalToStop();
                        this.videoSourcePlayer.WaitForStop();
                        this.pbVideo1.Visible = true;
                        this.videoSourcePlayer.Visible = true;
                        this.panel2.Visible = false;
                        this.CameraPreview();
                        this.pbVideo1.Visible = false;
                    }
                }
                else
                {
                    this.videoSourcePlayer.SignalToStop();
                    this.videoSourcePlayer.WaitForStop();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves the form by one pixel and back, then focuses each combo box and sends it an A
        /// keystroke; in a list-style combo box a typed letter selects a matching entry.
        /// </summary>
        private void VideoLiveForm_Shown(object sender, EventArgs e)
        {
            this.Left += 1;
            this.Left -= 1;
            cbMicrophone.Focus();
            SendKeys.Send("{A}");
            cbVideo.Focus();
            SendKeys.Send("{A}");
        }

        /// <summary>
        /// Starts a session that streams from an address entered in ExternalLinkForm; no local
        /// encoder is launched. Success stores the live id, sets UsesExternalLink and closes with
        /// Yes. Any failure keeps the dialog open: a server message or exception is shown, and a
        /// transport failure shows the retry message.
        /// </summary>
        private void externalLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            externalLink.LinkVisited = true;
            this.linkForm = new ExternalLinkForm();
            this.linkForm.TopMost = true;

            if (this.linkForm.ShowDialog() == DialogResult.OK)
            {
                this.linkAddress = this.linkForm.LinkAddress;
                Rain.Data.CallRet ca = null;
                bool start = false;
                try
                {
                    bool hasDevice = false;
                    _BoardIdentity = PotServer.GetConnectedPotDevices(out hasDevice);

                    var postObj = new post_object_live_external(Globals.ThisAddIn.ActiveUser.UserID,
                      Globals.ThisAddIn.ActiveUser.Auth, "1.5", Rain.ResourcesManager.CurrentUsedCultureName,
                      Globals.ThisAddIn.ActiveLesson.ID, 2, _BoardIdentity, this.linkAddress);

                    ca = Utils.PostJSON(@"/api/lesson/live/start_live/", postObj);
                    if (ca.OK)
                    {
                        RainClassroom.Live.StartLiveRet jres = JsonConvert.DeserializeObject<RainClassroom.Live.StartLiveRet>(ca.Response);

                        if (jres.OK && jres.Data != null)
                        {
                            this._LiveID = jres.Data.live_id;
                            start = true;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(jres.Msg))
                            {
                                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBoxManager.Show_InvokeRequired(jres.Msg, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }));
                                // Returning here or falling through gives the same result, because
                                // start is still false.
                                return;
                            }
                        }
                    }
                    else
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, RainData.Properties.Resources.startliveerror + string.Format(":{0}", ex.Message), RainData.Properties.Resources.String_GENERAL_PROMPT);
                    return;
                }
                if (!start)
                    return;
                this.UsesExternalLink = true;
                this.DialogResult = System.Windows.Forms.DialogResult.Yes;
            }
        }

        /// <summary>
        /// Tells the caller the session streams from an external address, so no local encoder or
        /// watchdog exists for it.
        /// </summary>
        public bool UsesExternalLink = false;
        private string linkAddress = string.Empty;
        private ExternalLinkForm linkForm;
        /// <summary>
        /// Same flow as externalLink_LinkClicked, including marking externalLink as visited, so
        /// both links lead to the same start_live request.
        /// </summary>
        private void hdLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            externalLink.LinkVisited = true;
            this.linkForm = new ExternalLinkForm();
            this.linkForm.TopMost = true;

            if (this.linkForm.ShowDialog() == DialogResult.OK)
            {
                this.linkAddress = this.linkForm.LinkAddress;
                Rain.Data.CallRet ca = null;
                bool start = false;
                try
                {
                    bool hasDevice = false;
                    _BoardIdentity = PotServer.GetConnectedPotDevices(out hasDevice);

                    var postObj = new post_object_live_external(Globals.ThisAddIn.ActiveUser.UserID,
                      Globals.ThisAddIn.ActiveUser.Auth, "1.5", Rain.ResourcesManager.CurrentUsedCultureName,
                      Globals.ThisAddIn.ActiveLesson.ID, 2, _BoardIdentity, this.linkAddress);

                    ca = Utils.PostJSON(@"/api/lesson/live/start_live/", postObj);
                    if (ca.OK)
                    {
                        RainClassroom.Live.StartLiveRet jres = JsonConvert.DeserializeObject<RainClassroom.Live.StartLiveRet>(ca.Response);

                        if (jres.OK && jres.Data != null)
                        {
                            this._LiveID = jres.Data.live_id;
                            start = true;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(jres.Msg))
                            {
                                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                                {
                                    MessageBoxManager.Show_InvokeRequired(jres.Msg, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                }));
                                return;
                            }
                        }
                    }
                    else
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY, RainData.Properties.Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, RainData.Properties.Resources.startliveerror + string.Format(":{0}", ex.Message), RainData.Properties.Resources.String_GENERAL_PROMPT);
                    return;
                }
                if (!start)
                    return;
                this.UsesExternalLink = true;
                this.DialogResult = System.Windows.Forms.DialogResult.Yes;
            }
        }

        /// <summary>
        /// Speed-test poll. It stops its own timer first so a slow tick cannot overlap the next,
        /// re-arms for one second while the test runs, and when it ends shows the recheck link and
        /// the result.
        /// </summary>
        private void CheckNetSpeedResult(object state)
        {
            _checkNetSpeedTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (PerformanceEvaluatorHelper.Running)
            {
                _checkNetSpeedTimer.Change(1000, 1000);
            }
            else
            {
                // The timer runs on a pool thread, so the link is shown on the UI thread.
                try
                {
                    base.Invoke(new Action(() => { linkLabel_ReCheckSpeed.Visible = true; }));
                }
                catch
                {
                }
                ResetNetSpeedTip();
            }
        }

        /// <summary>
        /// Stops polling and aborts a running speed test so neither outlives the dialog.
        /// </summary>
        private void VideoLiveForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_checkNetSpeedTimer != null)
            {
                _checkNetSpeedTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            if(PerformanceEvaluatorHelper.Running)
            {
                PerformanceEvaluatorHelper.StopSpeedTest();
            }
        }

        private void linkLabel_ReCheckSpeed_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            StartSpeedTest();
        }

        /// <summary>
        /// Hides the recheck link until the result arrives and starts polling every second;
        /// CheckNetSpeedResult shows the link again.
        /// </summary>
        private void StartSpeedTest()
        {
            linkLabel_ReCheckSpeed.Visible = false;
            PerformanceEvaluatorHelper.StartSpeedTest();
            _checkNetSpeedTimer.Change(1000, 1000);
            label_NetSpeedResult.Text = RainData.Properties.Resources.String_LIVE_CHECKINGSPEED;
            label_NetSpeedResult.ForeColor = Color.FromArgb(51, 51, 51);
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container; the parameterless Dispose called from OnClosing
        /// releases the devices.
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
        /// Creates and lays out the controls and wires their events; trackBar1's Maximum of 100
        /// sets the 0 to 100 volume scale that SetVolume and SetVolumnImg assume.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoLiveForm));
            this.btnOK = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.linkLabel_ReCheckSpeed = new System.Windows.Forms.LinkLabel();
            this.label_NetSpeedResult = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pbVideo = new System.Windows.Forms.PictureBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cbPreview = new System.Windows.Forms.CheckBox();
            this.cbVideo = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.outputBar = new VolumeBar();
            this.label6 = new System.Windows.Forms.Label();
            this.cbOutput = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.inputBar = new VolumeBar();
            this.label3 = new System.Windows.Forms.Label();
            this.lblVolume = new System.Windows.Forms.Label();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.pbSound = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbMicrophone = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.videoSourcePlayer = new AForge.Controls.VideoSourcePlayer();
            this.pbVideo1 = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.pbClose = new System.Windows.Forms.PictureBox();
            this.externalLink = new System.Windows.Forms.LinkLabel();
            this.hdLink = new System.Windows.Forms.LinkLabel();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbVideo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbSound)).BeginInit();
            this.videoSourcePlayer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbVideo1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbClose)).BeginInit();
            this.SuspendLayout();
            // btnOK
            this.btnOK.BackColor = System.Drawing.Color.FromArgb(80, 150, 245);
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // panel1
            this.panel1.BackColor = System.Drawing.Color.FromArgb(248, 248, 248);
            this.panel1.Controls.Add(this.linkLabel_ReCheckSpeed);
            this.panel1.Controls.Add(this.label_NetSpeedResult);
            this.panel1.Controls.Add(this.label9);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.label8);
            this.panel1.Controls.Add(this.cbPreview);
            this.panel1.Controls.Add(this.cbVideo);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.outputBar);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.cbOutput);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.inputBar);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.lblVolume);
            this.panel1.Controls.Add(this.trackBar1);
            this.panel1.Controls.Add(this.pbSound);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.cbMicrophone);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.videoSourcePlayer);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // linkLabel_ReCheckSpeed
            resources.ApplyResources(this.linkLabel_ReCheckSpeed, "linkLabel_ReCheckSpeed");
            this.linkLabel_ReCheckSpeed.Cursor = System.Windows.Forms.Cursors.Hand;
            this.linkLabel_ReCheckSpeed.LinkColor = System.Drawing.Color.FromArgb(80, 150, 245);
            this.linkLabel_ReCheckSpeed.Name = "linkLabel_ReCheckSpeed";
            this.linkLabel_ReCheckSpeed.TabStop = true;
            this.linkLabel_ReCheckSpeed.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_ReCheckSpeed_LinkClicked);
            // label_NetSpeedResult
            resources.ApplyResources(this.label_NetSpeedResult, "label_NetSpeedResult");
            this.label_NetSpeedResult.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label_NetSpeedResult.Name = "label_NetSpeedResult";
            // label9
            resources.ApplyResources(this.label9, "label9");
            this.label9.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label9.Name = "label9";
            // pictureBox1
            this.pictureBox1.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // panel2
            this.panel2.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            this.panel2.Controls.Add(this.pbVideo);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // pbVideo
            this.pbVideo.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            resources.ApplyResources(this.pbVideo, "pbVideo");
            this.pbVideo.Name = "pbVideo";
            this.pbVideo.TabStop = false;
            // label8
            resources.ApplyResources(this.label8, "label8");
            this.label8.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label8.Name = "label8";
            // cbPreview
            resources.ApplyResources(this.cbPreview, "cbPreview");
            this.cbPreview.Name = "cbPreview";
            this.cbPreview.UseVisualStyleBackColor = true;
            this.cbPreview.CheckedChanged += new System.EventHandler(this.cbPreview_CheckedChanged);
            // cbVideo
            resources.ApplyResources(this.cbVideo, "cbVideo");
            this.cbVideo.FormattingEnabled = true;
            this.cbVideo.Name = "cbVideo";
            this.cbVideo.SelectedIndexChanged += new System.EventHandler(this.cbVideo_SelectedIndexChanged);
            // label7
            resources.ApplyResources(this.label7, "label7");
            this.label7.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label7.Name = "label7";
            // outputBar
            resources.ApplyResources(this.outputBar, "outputBar");
            this.outputBar.Name = "outputBar";
            // label6
            resources.ApplyResources(this.label6, "label6");
            this.label6.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label6.Name = "label6";
            // cbOutput
            resources.ApplyResources(this.cbOutput, "cbOutput");
            this.cbOutput.Name = "cbOutput";
            this.cbOutput.UseVisualStyleBackColor = true;
            this.cbOutput.CheckedChanged += new System.EventHandler(this.cbOutput_CheckedChanged);
            // label5
            this.label5.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            resources.ApplyResources(this.label5, "label5");
            this.label5.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label5.Name = "label5";
            // inputBar
            resources.ApplyResources(this.inputBar, "inputBar");
            this.inputBar.Name = "inputBar";
            // label3
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label3.Name = "label3";
            // lblVolume
            resources.ApplyResources(this.lblVolume, "lblVolume");
            this.lblVolume.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.lblVolume.Name = "lblVolume";
            // trackBar1
            resources.ApplyResources(this.trackBar1, "trackBar1");
            this.trackBar1.LargeChange = 1;
            this.trackBar1.Maximum = 100;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.TabStop = false;
            this.trackBar1.TickFrequency = 2;
            this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            // pbSound
            resources.ApplyResources(this.pbSound, "pbSound");
            this.pbSound.Name = "pbSound";
            this.pbSound.TabStop = false;
            // label2
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label2.Name = "label2";
            // cbMicrophone
            resources.ApplyResources(this.cbMicrophone, "cbMicrophone");
            this.cbMicrophone.FormattingEnabled = true;
            this.cbMicrophone.Name = "cbMicrophone";
            this.cbMicrophone.SelectedIndexChanged += new System.EventHandler(this.cbMicrophone_SelectedIndexChanged);
            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label1.Name = "label1";
            // videoSourcePlayer
            this.videoSourcePlayer.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            this.videoSourcePlayer.BorderColor = System.Drawing.Color.FromArgb(248, 248, 248);
            this.videoSourcePlayer.Controls.Add(this.pbVideo1);
            resources.ApplyResources(this.videoSourcePlayer, "videoSourcePlayer");
            this.videoSourcePlayer.Name = "videoSourcePlayer";
            this.videoSourcePlayer.VideoSource = null;
            // pbVideo1
            this.pbVideo1.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            resources.ApplyResources(this.pbVideo1, "pbVideo1");
            this.pbVideo1.Name = "pbVideo1";
            this.pbVideo1.TabStop = false;
            // label4
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label4.Name = "label4";
            // pbClose
            resources.ApplyResources(this.pbClose, "pbClose");
            this.pbClose.Name = "pbClose";
            this.pbClose.TabStop = false;
            this.pbClose.Click += new System.EventHandler(this.pbClose_Click);
            // externalLink
            resources.ApplyResources(this.externalLink, "externalLink");
            this.externalLink.Cursor = System.Windows.Forms.Cursors.Hand;
            this.externalLink.LinkColor = System.Drawing.Color.FromArgb(80, 150, 245);
            this.externalLink.Name = "externalLink";
            this.externalLink.TabStop = true;
            this.externalLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.externalLink_LinkClicked);
            // hdLink
            resources.ApplyResources(this.hdLink, "hdLink");
            this.hdLink.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hdLink.LinkColor = System.Drawing.Color.FromArgb(80, 150, 245);
            this.hdLink.Name = "hdLink";
            this.hdLink.TabStop = true;
            this.hdLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.hdLink_LinkClicked);
            // VideoLiveForm
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.hdLink);
            this.Controls.Add(this.externalLink);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.pbClose);
            this.Name = "VideoLiveForm";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VideoLiveForm_FormClosing);
            this.Load += new System.EventHandler(this.VideoLiveForm_Load);
            this.Shown += new System.EventHandler(this.VideoLiveForm_Shown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbVideo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbSound)).EndInit();
            this.videoSourcePlayer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbVideo1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbClose)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pbClose;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbMicrophone;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TrackBar trackBar1;
        private System.Windows.Forms.PictureBox pbSound;
        private System.Windows.Forms.Label lblVolume;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Input level bar, drawn by waveIn_DataAvailable from 0 to 100.
        /// </summary>
        private VolumeBar inputBar;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox cbOutput;
        /// <summary>
        /// Output bar, animated from the input level while loopback is on.
        /// </summary>
        private VolumeBar outputBar;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox cbPreview;
        private System.Windows.Forms.ComboBox cbVideo;
        private System.Windows.Forms.Label label7;
        /// <summary>
        /// Camera preview player; CameraPreview sets its source, and every stop path signals it and
        /// waits for it.
        /// </summary>
        private AForge.Controls.VideoSourcePlayer videoSourcePlayer;
        private System.Windows.Forms.PictureBox pbVideo;
        /// <summary>
        /// Placeholder panel shown whenever no preview is running.
        /// </summary>
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.PictureBox pbVideo1;
        private System.Windows.Forms.LinkLabel externalLink;
        private System.Windows.Forms.LinkLabel hdLink;
        /// <summary>
        /// Screen preview target, filled by RefreshScreenPreview every 100 ms.
        /// </summary>
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label_NetSpeedResult;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.LinkLabel linkLabel_ReCheckSpeed;
    }
}
