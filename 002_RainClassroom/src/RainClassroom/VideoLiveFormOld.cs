/*
 * Runs a device-setup dialog for starting a live stream. The user picks a microphone and a camera,
 * sets the microphone volume, watches an input level meter, can monitor the microphone and preview
 * the camera, and then asks the server for a push URL. When the server returns one, audio and
 * video are pushed through the FFmpeg helper, and a one-second timer restarts ffmpeg if its
 * process has gone. Load must run before the rest: it fills the device lists and the
 * name-to-endpoint map that the volume and mute methods read through _SelectedMicrophone, and it
 * sets the XP flag that btnOK_Click waits on. The bool constructor opens the same dialog in
 * settings mode, where OK only restarts ffmpeg if the device choice has changed, and CloseLive
 * ends the stream on the server and kills the push processes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using RainData.Properties;
using RainForms;
using AForge.Controls;
using AForge.Video;
using AForge.Video.DirectShow;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using RainUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RainData;
using Definations = Rain.Definations;
using System.Threading;

namespace RainClassroom
{
    public partial class VideoLiveFormOld : ShadowForm
    {
        /// <summary>
        /// 客户端权限验证的窗口
        /// </summary>
        private PermissionForm _PermissionForm;
        /// <summary>
        /// 视频设备
        /// </summary>
        private FilterInfoCollection _VideoDevices;
        /// <summary>
        /// 默认音量
        /// </summary>
        private float DefaultVolume = 50;
        /// <summary>
        /// 是否开启视频直播
        /// </summary>
        private bool _LiveVideo = true;
        /// <summary>
        /// 硬件设备名称-MMDevice对象
        /// </summary>
        private Dictionary<string, MMDevice> _DeviceHash = new Dictionary<string, MMDevice>();
        /// <summary>
        /// 是否是直播设置
        /// </summary>
        private bool _LiveSetting;
        /// <summary>
        /// 声音最大值
        /// </summary>
        private const float _MaxVolume = 65535f;
        /// <summary>
        /// 是否是XP系统
        /// </summary>
        private bool _IsXP;
        /// <summary>
        /// XP下面fixff.cmd命令是否完成
        /// </summary>
        private bool _Completed;
        /// <summary>
        /// 正常退出直播，退出标志（用来和ffmpeg异常退出做区分）
        /// </summary>
        private bool _NormalTerminate;
        /// <summary>
        /// 检测ffmpeg进程是否退出
        /// </summary>
        private System.Threading.Timer _FFMpegTimer;
        /// <summary>
        /// 是否拥有麦克风
        /// </summary>
        private bool _HasMicrophone = true;
        /// <summary>
        /// 是否拥有视频设备
        /// </summary>
        private bool _HasVideo = true;
        /// <summary>
        /// 输入源音量声音对象
        /// </summary>
        private WaveInEvent _WaveIn;
        /// <summary>
        /// 输出源音量声音参数对象
        /// </summary>
        private BufferedWaveProvider bwp;
        /// <summary>
        /// 输出源的音量声音对象
        /// </summary>
        private WaveOut _WaveOut;
        /// <summary>
        /// 已选择的麦克风
        /// </summary>
        public string _SelectedMicrophone = string.Empty;
        /// <summary>
        /// 已选择的视频设备
        /// </summary>
        public string _SeletedVideo = string.Empty;
        /// <summary>
        /// 老师的设备Indentity信息
        /// </summary>
        private  string[] _BoardIdentity;
        /// <summary>
        /// 已选择的麦克风
        /// </summary>
        private  string selectedMicrophone = string.Empty;
        /// <summary>
        /// 已选择的视频设备
        /// </summary>
        private  string selectedVideo = string.Empty;
        /// <summary>
        /// 设置前保存的当前音量大小
        /// </summary>
        private float _CurrentVolume = 50;
        /// <summary>
        /// 当前进程
        /// </summary>
        private Process _FFMpegProc;
        /// <summary>
        /// 直播的ID
        /// </summary>
        private int _LiveID = -1;
        /// <summary>
        /// 直播是否开启
        /// </summary>
        private bool _IsOpen = true;
        /// <summary>
        /// 开启直播的拼接的URL
        /// </summary>
        private string _StartLive = string.Empty;
        /// <summary>
        /// Set in btnOK_Click to the moniker string of the chosen camera, and only when video is
        /// permitted and a camera is selected; it stays empty for audio-only and link-based starts.
        /// </summary>
        public string DeviceMoniker = string.Empty;
        /// <summary>
        /// Holds the push URL from the start-live response once it is non-empty; _StartLive keeps
        /// the same value for restarts of ffmpeg.
        /// </summary>
        public string LiveUrl = string.Empty;
        /// <summary>
        /// 空构造函数
        /// </summary>
        public VideoLiveFormOld()
        {
            InitializeComponent();
            Application.EnableVisualStyles();
            _PermissionForm = new PermissionForm();
            base.Reset();
            // DropDownList makes both device boxes pick-only, so every selection is a name from
            // the enumerated lists; the settings constructor switches them back to DropDown.
            cbMicrophone.DropDownStyle = ComboBoxStyle.DropDownList;
            cbVideo.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        //直播设置构造
        public VideoLiveFormOld(bool liveSetting)
            : this()
        {
            // Choosing this overload is what puts the form in settings mode; the argument's value
            // is not read.
            _LiveSetting = true;
            externalLink.Visible = false;
            cbMicrophone.DropDownStyle = ComboBoxStyle.DropDown;
            cbVideo.DropDownStyle = ComboBoxStyle.DropDown;
            // In settings mode the device boxes and the preview box are locked, so the form only
            // shows the choices that GetMicrophone reselects from _SelectedMicrophone and
            // _SeletedVideo.
            cbVideo.Enabled = false;
            cbMicrophone.Enabled = false;
            cbPreview.Enabled = false;
        }
        private void pbClose_Click(object sender, EventArgs e)
        {
            // The culture handler is removed before the dialog result is set, because
            // CultureChanged is static and would otherwise keep calling into this form.
            Rain.ResourcesManager.CultureChanged -= ResourcesManager_CultureChanged;
            DialogResult = DialogResult.OK;
        }
        private void ResourcesManager_CultureChanged(object sender, EventArgs e)
        {
            // A culture switch reapplies every localized property, including text, sizes and
            // positions, from the form's resources.
            ApplyResources();
        }
        private void ApplyResources()
        {
            // Invoke runs the body on the thread that owns the form's handle, so the handler works
            // whichever thread raises CultureChanged; it needs the handle, which exists by the
            // time Load calls this.
            this.Invoke(new MethodInvoker(() =>
            {
                ComponentResourceManager resources = new ComponentResourceManager(typeof(VideoLiveFormOld));
                System.Globalization.CultureInfo uiCulture = Rain.ResourcesManager.CurrentResourcesCulture;
                // The suspend and BeginInit calls mirror InitializeComponent, so applying many
                // properties causes a single layout pass at the end instead of one per control.
                this.panel1.SuspendLayout();
                this.panel2.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pbVideo)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbSound)).BeginInit();
                this.videoSourcePlayer.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pbVideo1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbClose)).BeginInit();
                this.SuspendLayout();

                resources.ApplyResources(this.btnOK, "btnOK", uiCulture);
                resources.ApplyResources(this.panel1, "panel1", uiCulture);
                resources.ApplyResources(this.panel2, "panel2", uiCulture);
                resources.ApplyResources(this.pbVideo, "pbVideo", uiCulture);
                resources.ApplyResources(this.label8, "label8", uiCulture);
                resources.ApplyResources(this.cbPreview, "cbPreview", uiCulture);
                resources.ApplyResources(this.cbVideo, "cbVideo", uiCulture);
                resources.ApplyResources(this.label7, "label7", uiCulture);
                resources.ApplyResources(this.outputBar, "outputBar", uiCulture);
                resources.ApplyResources(this.label6, "label6", uiCulture);
                resources.ApplyResources(this.cbOutput, "cbOutput", uiCulture);
                resources.ApplyResources(this.label5, "label5", uiCulture);
                resources.ApplyResources(this.inputBar, "inputBar", uiCulture);
                resources.ApplyResources(this.label3, "label3", uiCulture);
                resources.ApplyResources(this.lblVolume, "lblVolume", uiCulture);
                // The label's resource entry can reset its Text, so the current slider value is
                // written back straight after it.
                lblVolume.Text = trackBar1.Value.ToString();
                resources.ApplyResources(this.trackBar1, "trackBar1", uiCulture);
                resources.ApplyResources(this.pbSound, "pbSound", uiCulture);
                resources.ApplyResources(this.label2, "label2", uiCulture);
                resources.ApplyResources(this.externalLink, "externalLink", uiCulture);
                resources.ApplyResources(this.cbMicrophone, "cbMicrophone", uiCulture);
                resources.ApplyResources(this.label1, "label1", uiCulture);
                resources.ApplyResources(this.videoSourcePlayer, "videoSourcePlayer", uiCulture);
                resources.ApplyResources(this.pbVideo1, "pbVideo1", uiCulture);
                resources.ApplyResources(this.label4, "label4", uiCulture);
                resources.ApplyResources(this.pbClose, "pbClose", uiCulture);
                resources.ApplyResources(this.hdLink, "hdLink", uiCulture);
                
                // This second call uses the thread's current UI culture rather than uiCulture, and
                // because it runs later its values override those applied just above.
                resources.ApplyResources(this.externalLink, "externalLink");
                resources.ApplyResources(this, "$this", uiCulture);

                this.panel1.ResumeLayout(false);
                this.panel1.PerformLayout();
                this.panel2.ResumeLayout(false);
                ((System.ComponentModel.ISupportInitialize)(this.pbVideo)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbSound)).EndInit();
                this.videoSourcePlayer.ResumeLayout(false);
                ((System.ComponentModel.ISupportInitialize)(this.pbVideo1)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.pbClose)).EndInit();
                this.ResumeLayout(false);
                this.PerformLayout();
                // Resources can carry their own Visible values, so link visibility is set after
                // they are applied: externalLink is always hidden and hdLink follows the HDLive
                // feature flag.
                externalLink.Visible = false;
                hdLink.Visible = Rain.Conf.FuncStatus.HDLive;
            }));
        }
        private void VideoLiveForm_Load(object sender, EventArgs e)
        {
            // Init fills the device lists and sets the volume before localized text is applied,
            // and the handler is attached last so that only later culture changes reach it.
            Init();
            ApplyResources();
            Rain.ResourcesManager.CultureChanged += ResourcesManager_CultureChanged;
        }
        #region 窗体相关
        private void Init()
        {
            try
            {
                // The live preview player stays hidden until preview is switched on; panel2 is
                // shown in its place.
                videoSourcePlayer.Visible = false;
                //默认音量
                inputBar.Repaint(0, 8, true);
                // Both level meters start at zero before any audio arrives.
                outputBar.Repaint(0, 8, true);
                //获取麦克风及视频设备
                GetMicrophone();
                //XP电脑需要调动
                HandleXP();
                // The default of 50 is pushed to the slider, icon, label and device. SetVolume
                // changes a real endpoint only if binding in GetMicrophone has already selected a
                // mapped microphone; otherwise it returns without any change.
                trackBar1.Value = (int)DefaultVolume;
                SetVolumnImg((int)DefaultVolume);
                lblVolume.Text = DefaultVolume.ToString();
                SetVolume(DefaultVolume);
            }
            catch { }
        }
        /// <summary>
        /// Picks one of three speaker icons by slider value.
        /// </summary>
        private void SetVolumnImg(int volume)
        {
            try
            {
                // Thresholds: 0–20 gives sound1, 21–80 gives sound2 and 81–100 gives sound3; the
                // default of 50 shows sound2.
                if (volume <= 20)
                    pbSound.Image = RainData.Properties.Resources.sound1;
                else if (volume > 20 && volume <= 80)
                    pbSound.Image = RainData.Properties.Resources.sound2;
                else
                    pbSound.Image = RainData.Properties.Resources.sound3;
            }
            catch { }
        }
        /// <summary>
        /// 获取当前音量
        /// </summary>
        /// <returns></returns>
        private float GetCurrentVolume()
        {
            // Returns a level from 0 to 1 and returns 0 on any failure, so a failure reads the
            // same as a silent device.
            try
            {
                // On XP the mixer level from 0 to 65535 is divided by _MaxVolume; for example,
                // 32767 gives about 0.5. Other systems read the endpoint scalar of the selected
                // microphone.
                if (_IsXP)
                    return InputWaveStreamVolumeControl.MixerState.GetVolume() / _MaxVolume;
                else
                {
                    // A missing selection, or a name without a mapped endpoint, gives 0.
                    if (string.IsNullOrEmpty(_SelectedMicrophone) || !_DeviceHash.ContainsKey(_SelectedMicrophone))
                        return 0;
                    return _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.MasterVolumeLevelScalar;
                }
            }
            catch { }
            return 0;
        }
        private void HandleXP()
        {
            try
            {
                //判断是否XP系统
                bool isXP = (Environment.OSVersion.Platform == PlatformID.Win32NT &&
                    Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1);
                // XP is detected as NT version 5.1. The flag picks the mixer path in the volume
                // methods and remains false while GetMicrophone runs, because this method is
                // called after it.
                _IsXP = isXP;
                if (isXP)
                {
                    // The script is run from the parent folder of the configured ffmpeg path, with
                    // that folder as its working directory, and its output is redirected so it can
                    // be watched for the completion line.
                    ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(Config.Instance.FFmpegPath, "..", "fixff.cmd"))
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        WorkingDirectory = Path.Combine(Config.Instance.FFmpegPath, "..")
                    };
                    // Output is read asynchronously, so disposing the Process object here does not
                    // end the script. The handler is attached before BeginOutputReadLine, so no
                    // line is lost.
                    using (Process p = new Process())
                    {
                        p.StartInfo = psi;
                        p.Start();
                        p.OutputDataReceived += new DataReceivedEventHandler(P_OutputDataReceived);
                        p.BeginOutputReadLine();
                    }
                }
                else
                    _Completed = true;
            }
            catch { _Completed = true; }
        }
        /// <summary>
        /// Runs on the output-reading thread for each line of script output; an exact match of the
        /// completion line sets _Completed, which btnOK_Click polls before it pushes.
        /// </summary>
        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            //批处理命令完成
            if (e.Data == "-- done. --")
                _Completed = true;
        }
        #endregion

        #region 音频相关
        /// <summary>
        /// 获取系统麦克风
        /// </summary>
        private void GetMicrophone()
        {
            // list holds the audio capture names from DirectShow; their positions are later used
            // both for endpoint pairing and as waveIn device numbers.
            List<string> list = new List<string>();
            #region 获取麦克风-视频设备列表
            List<string> videoList = new List<string>();
            try
            {
                ArrayList _devlist = new ArrayList();
                string _error;
                // Only the device list is used; the error text is not checked, so a failed query
                // leaves list empty and leads to the no-microphone branch.
                DeveiceUtils.GetDevicesOfCat(DeviceEnum.AudioInputDevice, out _devlist, out _error);

                foreach (DsDevice _dev in _devlist)
                    list.Add(_dev.Name);
                if (_LiveVideo)
                {
                    // _VideoDevices is kept so that CameraPreview and btnOK_Click can map a
                    // cbVideo index back to a moniker; this relies on the box being bound to names
                    // in the same order.
                    _VideoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                    foreach (FilterInfo device in _VideoDevices)
                        videoList.Add(device.Name);
                }

            }
            catch { }
            #endregion
            #region 麦克风设备信息填充及视频相关
            try
            {
                // Only active capture endpoints are enumerated, into a list so they can be indexed
                // by position.
                var enumerator = new MMDeviceEnumerator();
                var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
                List<MMDevice> dvList = new List<MMDevice>();
                foreach (MMDevice device in devices)
                    dvList.Add(device);
                // Names and endpoints are paired by position only. For example, three DirectShow
                // names and two endpoints leave the third name unmapped, so volume, mute and
                // unmute calls do nothing for it; a repeated name keeps the later endpoint.
                for (int i = 0; i < list.Count; i++)
                {
                    if (dvList.Count > i)
                        _DeviceHash[list[i]] = dvList[i];
                }
            }
            catch { }
            finally
            {
                //绑定麦克风数据
                if (list.Count == 0)
                {
                    // With no microphone, a localized placeholder becomes the only item. OK is
                    // disabled, and the placeholder's name has no endpoint, so the volume methods
                    // return without effect.
                    if (Rain.ResourcesManager.CurrentUsedCultureName.ToLower() == "zh-cn")
                        list.Add("没有检测到麦克风");
                    else
                        list.Add("No microphone tested");
                    _HasMicrophone = false;
                    // Disabling OK here blocks starting a live stream; btnOK_Click also checks
                    // _HasMicrophone for the same case.
                    btnOK.Enabled = false;
                    cbMicrophone.DataSource = list;
                    pbSound.Image = RainData.Properties.Resources.volume1; 
                }
                else
                {
                    // The name chosen before binding is saved first, because assigning DataSource
                    // can raise SelectedIndexChanged, which overwrites _SelectedMicrophone with
                    // the first item. In settings mode, btnOK_Click compares against this saved
                    // value.
                    selectedMicrophone = _SelectedMicrophone;
                    cbMicrophone.DataSource = list;
                    pbSound.Image = RainData.Properties.Resources.volume2; 
                }
                //绑定视频
                if (videoList.Count == 0)
                {
                    if (Rain.ResourcesManager.CurrentUsedCultureName.ToLower() == "zh-cn")
                        videoList.Add("没有检测到视频设备");
                    else
                        videoList.Add("No video tested");
                    // With no camera the placeholder is bound, preview is disabled and _HasVideo
                    // blocks starting a live stream.
                    cbVideo.DataSource = videoList;
                    cbPreview.Enabled = false;
                    _HasVideo = false;
                }
                else
                {
                    // Same saved-before-binding step as for the microphone, so the earlier camera
                    // choice survives the selection change raised by binding.
                    selectedVideo = _SeletedVideo;
                    cbVideo.DataSource = videoList;
                }
                // Settings mode reselects the saved names. A name that is no longer present gives
                // IndexOf -1, which clears the selection, and both selection handlers return early
                // on -1.
                if (_LiveSetting)
                {
                    try
                    {
                        cbMicrophone.SelectedIndex = list.IndexOf(selectedMicrophone);
                        cbVideo.SelectedIndex = videoList.IndexOf(selectedVideo);
                    }
                    catch { }
                }
            }
            #endregion
        }
        #endregion 
        #region 音量数据填充
        /// <summary>
        /// The slider runs from 0 to 100, as set in the designer. Each move updates the icon, the
        /// label and the device volume, in that order.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            int volume = trackBar1.Value;
            SetVolumnImg(volume);
            lblVolume.Text = volume.ToString();
            SetVolume(volume);
        }
        /// <summary>
        /// 设置音量
        /// </summary>
        /// <param name="volumeSize">音量大小</param>
        public void SetVolume(float volumeSize)
        {
            // Takes a volume from 0 to 100.
            try
            {
                // XP scales to the 0–65535 mixer range: 50 becomes (int)(65535 × 50 / 100) =
                // 32767. Other systems set the endpoint scalar, so 50 becomes 0.5.
                if (_IsXP)
                    InputWaveStreamVolumeControl.MixerState.SetVolume((int)(_MaxVolume * volumeSize / 100));
                else
                {
                    // Without a selected, mapped microphone the call does nothing.
                    if (string.IsNullOrEmpty(_SelectedMicrophone) || !_DeviceHash.ContainsKey(_SelectedMicrophone))
                        return;
                    _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.MasterVolumeLevelScalar = volumeSize / 100;
                }
            }
            catch { }
        }
        /// <summary>
        /// 设置静音
        /// </summary>
        /// <returns></returns>
        public bool SetMute()
        {
            // Returns true when muting succeeded, and false when no mapped microphone is selected
            // or the call threw.
            try
            {
                //获取当前音量，便于退出时恢复
                if (_IsXP)
                {
                    // XP has no endpoint mute here, so the level is saved first and then set to 0.
                    // For example, a mixer reading of 0.5 saves 50, which SetCurrentVolume
                    // restores later.
                    _CurrentVolume = GetCurrentVolume() * 100;
                    InputWaveStreamVolumeControl.MixerState.SetVolume(0);
                }
                else
                {
                    if (string.IsNullOrEmpty(_SelectedMicrophone) || !_DeviceHash.ContainsKey(_SelectedMicrophone))
                        return false;
                    // On other systems only the mute flag is set and the level is left as it was,
                    // so SetCurrentVolume only needs to clear the flag.
                    _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.Mute = true;
                }
                return true;
            }
            catch { }
            return false;
        }
        #endregion
        #region 关闭直播
        /// <summary>
        /// 关闭FFmpeg
        /// </summary>
        public void CloseFFmpeg()
        {
            // Kills every process that the FFmpeg helper reports. A failing kill is skipped, so
            // the remaining processes are still tried.
            Process[] p = FFmpeg.GetProcesses();
            foreach (Process process in p)
            {
                try
                {
                    process.Kill();
                }
                catch { }
            }
        }
        /// <summary>
        /// 关闭直播
        /// </summary>
        /// <returns></returns>
        public bool CloseLive(bool close = false)
        {
            try
            {
                // _LiveID is still -1 when this instance never started a stream.
                var req = new
                {
                    Globals.ThisAddIn.ActiveUser.UserID,
                    Globals.ThisAddIn.ActiveUser.Auth,
                    Version = "1.5",
                    Language = Rain.ResourcesManager.CurrentUsedCultureName,
                    LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                    LiveID = _LiveID
                };
                // status stays -1 when the request fails; -1 / 100 is 0, which is not treated as
                // success.
                var response = Utils.PostJSON("/api/lesson/live/end_live/", req);
                int status = -1;
                // Integer division accepts any 2xx status: for example, 204 / 100 = 2, while 301 /
                // 100 = 3. A 401 also counts. close = true stops the stream locally whatever the
                // server answered.
                if (response.OK)
                    status = Convert.ToInt32(JObject.Parse(response.Response)["Status"]);
                //判断正常接口
                if (close || (status / 100 == 2 || status == 401))
                {
                    // This is set before the kill so the watchdog in CallBack sees a deliberate
                    // stop and does not restart ffmpeg. It is set under the watchdog's lock, so a
                    // tick already past its check ends first and the ffmpeg it started is killed
                    // below.
                    lock (this)
                        _NormalTerminate = true;
                    // Only this program's ffmpeg processes are killed.
                    Process[] ffmpeg = FFmpeg.GetProcesses();
                    foreach (Process p in ffmpeg)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch { }
                    }
                    // Processes are matched by name here, so every process called VideoLive is
                    // killed, not only ones started by this form.
                    Process[] videoLive = Process.GetProcessesByName("VideoLive");
                    foreach (Process p in videoLive)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch { }
                    }
                    try
                    {
                        // The Pic folder under the log directory is emptied and recreated;
                        // CallBack counts the files in this folder.
                        string liveTempPath = Path.Combine(RainUtils.Utils.GetLogDirectory(), "Pic");
                        try
                        {
                            if (Directory.Exists(liveTempPath))
                            {
                                Directory.Delete(liveTempPath, true);
                            }
                        }
                        catch { 
                            // If the first recursive delete throws, it is tried once more before
                            // moving on.
                            try
                            {
                                if (Directory.Exists(liveTempPath))
                                {
                                    Directory.Delete(liveTempPath, true); 
                                }
                            }
                            catch { }
                        }
                        // A delete can return before the folder has gone, so the loop polls every
                        // 50 ms for up to 2000 ms, which is 40 checks, before recreating the
                        // folder.
                        int delay = 0;
                        while (Directory.Exists(liveTempPath))
                        {
                            Thread.Sleep(50);
                            delay += 50;
                            if (delay >= 2000) break;
                        }
                        // The folder is recreated empty; if it still exists, CreateDirectory
                        // leaves it in place.
                        Directory.CreateDirectory(liveTempPath);
                    }
                    catch { }
                    // The stream counts as closed only after this branch has run. The timer is
                    // stopped so that the watchdog makes no further ticks.
                    _IsOpen = false;
                    CloseTimer();
                }
            }
            catch { }
            // _IsOpen starts true, so this returns true only once a call has reached the close
            // branch, either in this call or an earlier one.
            return !_IsOpen;
        }
        private void CloseTimer()
        {
            if (_FFMpegTimer != null)
            {
                // Change(-1, -1) means Timeout.Infinite for both due time and period, so no new
                // tick is scheduled before the timer is disposed.
                _FFMpegTimer.Change(-1, -1);
                _FFMpegTimer.Dispose();
            }
        }
        #endregion

        #region 选项事件
        private  void cbMicrophone_SelectedIndexChanged(object sender, EventArgs e)
        {
            // -1 occurs while a selection is cleared, for example during rebinding or when a saved
            // name is not found.
            if (cbMicrophone.SelectedIndex == -1) return;

            // The box is bound to a list of strings, so SelectedValue is the device name used as
            // the key into _DeviceHash.
            _SelectedMicrophone = cbMicrophone.SelectedValue.ToString();

            MMDevice device = GetDevice();
            // The newly chosen endpoint is unmuted, which undoes a SetMute left on it. An unmapped
            // name gives null and is skipped.
            if (device != null)
                device.AudioEndpointVolume.Mute = false;
            // The combo index is used as the waveIn device number, so the meter depends on
            // DirectShow order matching waveIn order.
            WaveIn(cbMicrophone.SelectedIndex);
        }
        /// <summary>
        /// 获取麦克风设备
        /// </summary>
        /// <returns></returns>
        private MMDevice GetDevice()
        {
            try
            {
                // An unknown name throws KeyNotFoundException and a null name throws
                // ArgumentNullException; both are caught and give null.
                return _DeviceHash[_SelectedMicrophone];
            }
            catch { }
            return null;
        }
        /// <summary>
        /// 输入源音量声音
        /// </summary>
        /// <param name="deviceNumber"></param>
        private void WaveIn(int deviceNumber)
        {
            try
            {
                // The earlier capture is unhooked and stopped before it is replaced, so buffers
                // from the old device cannot reach the meters.
                if (_WaveIn != null)
                {
                    _WaveIn.DataAvailable -= waveIn_DataAvailable;
                    _WaveIn.StopRecording();
                    _WaveIn.Dispose();
                }
                // 8 kHz, 16-bit mono gives 16000 bytes per second; WaveOut later copies this
                // format for the monitor buffer.
                _WaveIn = new WaveInEvent()
                {
                    WaveFormat = new WaveFormat(8000, 16, 1)
                };
                _WaveIn.DeviceNumber = deviceNumber;
                _WaveIn.StartRecording();
                _WaveIn.DataAvailable += new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
            }
            catch { }
        }
        private void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                // Capture buffers arrive on a NAudio thread, so the handler reruns itself on the
                // UI thread through a blocking Invoke before it touches any controls.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        waveIn_DataAvailable(sender, e);
                    }));
                    return;
                }
                // At volume 0 the meter is held at zero and no samples are passed to the monitor.
                if (trackBar1.Value == 0)
                {
                    inputBar.Repaint(0, 8, true);
                    return;
                } 

                //输出
                if (bwp != null)
                    bwp.AddSamples(e.Buffer, 0, e.BytesRecorded);

                // Reads the buffer as little-endian 16-bit samples, two bytes at a time.
                int maxValue = 32767;
                Int16 ss = 0;
                int dataSum = 0;
                //循环获取一个大致平均值
                for (int i = 0; i < e.BytesRecorded; i += 2)
                {
                    var data = (new byte[] { e.Buffer[i], e.Buffer[i + 1] });
                    // Math.Abs on -32768 overflows for Int16, so that sample is counted as 32767.
                    if (BitConverter.ToInt16(data, 0) == -32768)
                        dataSum += 32767;
                    else
                        dataSum += Math.Abs(BitConverter.ToInt16(data, 0));
                }
                // The level is 500 × mean absolute amplitude ÷ 32767, which is five times the mean
                // as a percentage. For example, 800 samples of magnitude 1000 give 800000 × 500 ÷
                // (800 × 32767) ≈ 15. A mean of 20% of full scale or more reaches the cap of 100.
                ss = (short)(dataSum * 500d / (e.BytesRecorded / 2 * maxValue));
                if (ss >= 100)
                    ss = 100;
                inputBar.Repaint(ss, 8, true);
                // The output meter is not measured. It draws a random 0–99 value scaled by the
                // input level, for example 60 × 0.5 = 30, and only while monitoring runs on a
                // machine with a sound card.
                if (bwp != null && SoundDevice.IsSoundCardInstalled())
                {
                    //输出元素
                    double res = ss * 1.0 / 100;
                    int random = new Random().Next(0, 100);
                    outputBar.Repaint((int)(random * res), 8, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Starts playing the captured microphone through the default output. _WaveIn must already
        /// exist, because its format is copied.
        /// </summary>
        private void WaveOut()
        {
            if (_WaveOut != null)
            {
                // Any earlier player is stopped and disposed first, so only one monitor plays at a
                // time.
                _WaveOut.Stop();
                _WaveOut.Dispose();
            }
            if (bwp != null)
                bwp.ClearBuffer();
            // The buffer uses the capture format, so the bytes added in waveIn_DataAvailable play
            // without conversion.
            bwp = new BufferedWaveProvider(_WaveIn.WaveFormat);
            // When playback falls behind, extra samples are dropped rather than raising an
            // exception when the buffer fills.
            bwp.DiscardOnBufferOverflow = true;
            _WaveOut = new WaveOut();
            _WaveOut.Init(bwp);
            _WaveOut.Play();
        }
        #endregion

        #region 窗体事件
        protected override void OnClosing(CancelEventArgs e)
        {
            // The culture handler is unhooked so the static event does not keep the closed form.
            Rain.ResourcesManager.CultureChanged -= ResourcesManager_CultureChanged;
            // Audio and preview are released after the Closing event has been raised.
            base.OnClosing(e);
            // This call resolves to the parameterless private Dispose below, not
            // Component.Dispose. It stops audio and preview only.
            Dispose();
        }
        private void Dispose()
        {
            try
            {
                //清除资源
                if (_WaveIn != null)
                {
                    // Capture is unhooked before it stops, so no buffer arrives during teardown;
                    // later the player is stopped, the buffer is cleared and the preview thread is
                    // awaited.
                    _WaveIn.DataAvailable -= waveIn_DataAvailable;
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
                // WaitForStop blocks until the preview's frame thread has ended.
                videoSourcePlayer.SignalToStop();
                videoSourcePlayer.WaitForStop();
            }
            catch { }
        }
        #endregion

        #region 权限校验
        /// <summary>
        /// 校验权限，进行不同处理
        /// </summary>
        /// <returns>0:失败 1：有权限 2：没权限</returns>
        public int CheckPermission(ref string noPermissionMessage)
        {
            // ret stays 0 for a non-2xx status, a failed request or an exception.
            int ret = 0;
            Rain.Data.CallRet result = null;
            try
            {
                bool res = false;
                // The connected board identities go into the request; the out flag is not read.
                _BoardIdentity = Pot.PotServer.GetConnectedPotDevices(out res);

                var req = new
                {
                    Globals.ThisAddIn.ActiveUser.UserID,
                    Globals.ThisAddIn.ActiveUser.Auth,
                    Version = "1.5",
                    Language = Rain.ResourcesManager.CurrentUsedCultureName,
                    LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                    PermissionType = 2,
                    BoardIdentity = _BoardIdentity
                };

                // A copy of the request, without Auth, is logged, so the log does not contain the
                // credential.
                JObject logReq = JObject.FromObject(req);
                logReq.Remove("Auth");
                Globals.ThisAddIn.log(string.Format("Check permission request:{0}", JsonConvert.SerializeObject(logReq)),
                         Rain.Definations.LogLevel.Warning);
                result = Utils.PostJSON("/api/lesson/pc_check_permission", req);
                if (result.OK)
                {
                    JObject jRes = JObject.Parse(result.Response);
                    int status = Convert.ToInt32(jRes["Status"]);
                    // Data is read back as text and parsed again as its own object.
                    jRes = JObject.Parse(jRes["Data"].ToString());
                    if (status / 100 == 2)
                    {
                        // With a 2xx status, HasPermission picks 1 or 2. For 2, the permission
                        // window is shown non-modally with the server's message.
                        if ((bool)jRes["HasPermission"])
                            ret = 1;
                        else
                        {
                            ret = 2;
                            _PermissionForm.StartPosition = FormStartPosition.CenterScreen;
                            _PermissionForm.TopMost = true;
                            _PermissionForm.Show();
                            _PermissionForm.SetText((string)jRes["NoPermissionMessage"]);
                        }
                    }
                    else if (jRes.ContainsKey("NoPermissionMessage"))
                    {
                        noPermissionMessage = (string)jRes["NoPermissionMessage"];
                    }
                }
                else
                {
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBoxManager.Show_InvokeRequired(Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                                Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }));
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.log(string.Format("Check permission error:{0}", e.ToString()),
                        Rain.Definations.LogLevel.Warning);
                Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBoxManager.Show_InvokeRequired(Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                            Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }));
            }
            // The raw response is logged only when permission is not granted. result is still null
            // if the exception happened before the post.
            if (ret == 0 || ret == 2)
                Globals.ThisAddIn.log(string.Format("Check permission response:{0}", JsonConvert.SerializeObject(result)),
                         Rain.Definations.LogLevel.Warning);
            return ret;
        }
        #endregion

        #region 直播相关
        private void btnOK_Click(object sender, EventArgs e)
        {
            //修改默认配置
            if (_LiveSetting)
            {
                // In settings mode ffmpeg is restarted only when a device name differs from the
                // names saved in GetMicrophone. StartFFmpeg pushes again only when this instance
                // holds a URL in _StartLive.
                if (selectedMicrophone != _SelectedMicrophone || selectedVideo != _SeletedVideo)
                {
                    CloseFFmpeg();
                    StartFFmpeg();
                }

                // OK ends settings mode, while Yes at the end of the other branch signals that a
                // stream has started.
                DialogResult = DialogResult.OK;
            }
            else
            {
                //没有音频设备不能开启直播
                if(!_HasMicrophone || !_HasVideo)
                {
                    // Both a microphone and a camera must have been detected before a stream can
                    // start.
                    MessageBox.Show(this, Resources.startliveerror, Resources.String_GENERAL_PROMPT);
                    return;
                }
                #region 摄像头视频权限处理
                try
                {
                    // Declining camera permission does not stop the start; VideoPermit stays false
                    // and Push receives no video device.
                    if (!Globals.ThisAddIn.VideoPermit)
                    {
                        VideoLivePermissionForm _VideoLivePermissionForm = new VideoLivePermissionForm();
                        if (_VideoLivePermissionForm.ShowDialog() == DialogResult.Yes)
                            Globals.ThisAddIn.VideoPermit = true;
                    }
                }
                catch { }
                #endregion
                bool result = false;
                Rain.Data.CallRet response = null;
                bool previewed = false;
                try
                {
                    bool res = false;
                    // The connected board identities are sent with the request; the out flag is
                    // not read.
                    _BoardIdentity = Pot.PotServer.GetConnectedPotDevices(out res);

                    var req = new
                    {
                        Globals.ThisAddIn.ActiveUser.UserID,
                        Globals.ThisAddIn.ActiveUser.Auth,
                        Version = "1.5",
                        Language = Rain.ResourcesManager.CurrentUsedCultureName,
                        LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                        BoardIdentity = _BoardIdentity,
                        LiveType = 2
                    };

                    response = Utils.PostJSON("/api/lesson/live/start_live/", req);
                    if (response.OK)
                    {
                        JObject jres = JObject.Parse(response.Response);
                        int status = Convert.ToInt32(jres["Status"]);
                        string strRes = jres["Data"].ToString();
                        jres = JObject.Parse(strRes);
                        // For a 2xx status the push URL and live ID are read. A missing live_id
                        // makes the cast throw, which leads to the catch below.
                        if (status / 100 == 2)
                        {
                            string liveUrl = (string)jres["live_urls"];
                            _LiveID = (int)jres["live_id"];
                            _StartLive = liveUrl;

                            // An empty URL leaves result false, so the form stays open without a
                            // message.
                            if (!string.IsNullOrEmpty(liveUrl))
                            {
                                LiveUrl = liveUrl;
                                Globals.ThisAddIn.log(string.Format("LiveUrl：{0}", liveUrl), Rain.Definations.LogLevel.Warning);
                                //XP系统等待
                                while (!_Completed)
                                    System.Threading.Thread.Sleep(50);
                                if (cbPreview.Checked)
                                {
                                    // The preview is stopped and awaited before ffmpeg is
                                    // launched. previewed records this so the catch can restart
                                    // the preview if launching fails.
                                    videoSourcePlayer.SignalToStop();
                                    videoSourcePlayer.WaitForStop();
                                    previewed = true;
                                }

                                #region FFmpeg调用
                               
                                // Pushes the chosen camera, or no video when it is not permitted,
                                // together with the chosen microphone, to the server's URL.
                                FFmpeg.Create()
                                     .WithSource("Directshow")
                                     .WithDest(liveUrl)
                                     .Push(Globals.ThisAddIn.VideoPermit ? _SeletedVideo : null, _SelectedMicrophone,null);
                                #endregion
                                // The watchdog's first tick comes after 10 seconds, which gives
                                // ffmpeg time to appear, and then one tick follows each second.
                                _FFMpegTimer = new System.Threading.Timer(CallBack, null, 10000, 1000);
                                result = true;
                            }
                        }
                        else if (jres.ContainsKey("msg"))
                        {
                            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBoxManager.Show_InvokeRequired(jres["msg"].ToString(),
                                       Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            }));
                        }
                    }
                    else
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBoxManager.Show_InvokeRequired(Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                                    Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Restores the preview stopped above before the error is logged and shown.
                    if (previewed)
                        CameraPreview();
                    Globals.ThisAddIn.log(string.Format("Start live error,Exception:{0},Json:{1}", ex.ToString(), JsonConvert.SerializeObject(response)),
                        Rain.Definations.LogLevel.Warning);
                    MessageBox.Show(this, string.Format(Resources.startliveerror + ":{0}", ex.Message), Resources.String_GENERAL_PROMPT);
                    return;
                }
                // A failed or refused request has already shown its message, so the form stays
                // open.
                if (!result) return;
                //跳转提示 
                if (Globals.ThisAddIn.VideoPermit && cbVideo.SelectedIndex != -1)
                    DeviceMoniker = _VideoDevices[cbVideo.SelectedIndex].MonikerString;
                DialogResult = DialogResult.Yes;
            }
        }
        /// <summary>
        /// Synchronized locks on this instance, the same lock CloseLive takes, so ticks never
        /// overlap each other or the setting of _NormalTerminate.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void CallBack(object state)
        {
            // After a deliberate close every tick returns here, so ffmpeg is not restarted.
            if (_NormalTerminate)
                return;
            // After a restart _FFMpegProc is null, so the next tick picks up whichever
            // helper-reported process is listed first.
            if (_FFMpegProc == null)
            {
                // The first of this program's ffmpeg processes is adopted as the watched process.
                Process[] p = FFmpeg.GetProcesses();
                if (p != null && p.Length > 0)
                    _FFMpegProc = p[0];
            }
            // With no running process, either none found or the watched one exited, ffmpeg is
            // pushed again to _StartLive.
            if (_FFMpegProc == null || _FFMpegProc.HasExited)
                StartFFmpeg(); 
            else
            {
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(Path.Combine(RainUtils.Utils.GetLogDirectory(), "Pic"));
                    // More than 3000 files in Pic kills the watched ffmpeg and stops the timer, so
                    // no further tick restarts it.
                    if (dir.GetFiles().Length > 3000)
                    {
                        _FFMpegProc.Kill();
                        CloseTimer();
                    }
                }
                catch { }
            } 
        }
        /// <summary>
        /// 开启FFmpeg
        /// </summary>
        private void StartFFmpeg()
        {
            // Without a push URL, nothing is started.
            if (!string.IsNullOrEmpty(_StartLive))
            {
                #region FFmpeg调用 
                FFmpeg.Create()
                    .WithSource("Directshow")
                    .WithDest(_StartLive)
                     .Push(Globals.ThisAddIn.VideoPermit ? _SeletedVideo : null, _SelectedMicrophone,null);
                #endregion
               // The handle is cleared so the next watchdog tick looks up the newly started
               // process.
               _FFMpegProc = null;
            }
        }
        #endregion

        #region 功能实现
        /// <summary>
        /// 恢复之前设置的音量
        /// </summary>
        public bool SetCurrentVolume()
        {
            // Reverses SetMute: XP writes back the saved level and other systems clear the mute
            // flag. An unknown or null microphone name throws, is caught and returns false.
            try
            {
                if (_IsXP)
                    SetVolume(_CurrentVolume);
                else
                    _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.Mute = false;
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// 开启输出伴音
        /// </summary>
        private void cbOutput_CheckedChanged(object sender, EventArgs e)
        {
            // Monitoring needs a selected microphone, because WaveOut copies the format of the
            // capture started for it.
            if (cbMicrophone.SelectedIndex == -1)
                return;
            try
            {
                if (cbOutput.Checked)
                    WaveOut();
                else
                {
                    if (_WaveOut != null)
                    {
                        _WaveOut.Stop();
                        _WaveOut.Dispose();
                    }
                    if (bwp != null)
                        bwp.ClearBuffer();
                    // The buffer is dropped so that waveIn_DataAvailable stops feeding it and
                    // stops drawing the output meter, which is then reset to zero.
                    bwp = null;
                    outputBar.Repaint(0, 8, false);
                }
            }
            catch { }
        }
        /// <summary>
        /// 视频预览
        /// </summary>
        private void cbPreview_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbPreview.Checked)
                {
                    // Declining permission unchecks the box. That raises this handler again with
                    // Checked false, which stops any preview, and the check below then skips
                    // starting one.
                    if (!Globals.ThisAddIn.VideoPermit)
                    {
                        VideoLivePermissionForm _VideoLivePermissionForm = new VideoLivePermissionForm();
                        if (_VideoLivePermissionForm.ShowDialog() == DialogResult.Yes)
                            Globals.ThisAddIn.VideoPermit = true;
                        else
                            cbPreview.Checked = false;
                    }
                    if (Globals.ThisAddIn.VideoPermit)
                    {
                        // The player replaces the grey placeholder panel while the preview runs,
                        // and pbVideo1 is shown only while the capture is being set up.
                        pbVideo1.Visible = true;
                        videoSourcePlayer.Visible = true;
                        panel2.Visible = false;
                        CameraPreview();
                        pbVideo1.Visible = false;
                    }
                }
                else
                {
                    // Unchecking stops capture and waits; the PlayingFinished handler then shows
                    // the placeholder again.
                    videoSourcePlayer.SignalToStop();
                    videoSourcePlayer.WaitForStop();
                }
            }
            catch { }
        }
        //摄像头预览
        private void CameraPreview()
        {
            // The camera is found by cbVideo's index in _VideoDevices and asked for 1 frame per
            // second.
            VideoCaptureDevice videoSource = new VideoCaptureDevice(_VideoDevices[cbVideo.SelectedIndex].MonikerString);
            videoSource.DesiredFrameRate =  1;
            videoSourcePlayer.VideoSource = videoSource;
            videoSourcePlayer.Start();
            videoSourcePlayer.PlayingFinished += new PlayingFinishedEventHandler(VideoSourcePlayer_PlayingFinished);
        }
        //摄像头预览结束
        private void VideoSourcePlayer_PlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            // Runs when playback ends for any reason, hiding the player and showing the
            // placeholder again.
            videoSourcePlayer.Visible = false;
            panel2.Visible = true;
        }
        //摄像头
        private void cbVideo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbVideo.SelectedIndex == -1) return;
            // The selected name is what btnOK_Click passes to ffmpeg and compares in settings
            // mode.
            _SeletedVideo = cbVideo.SelectedValue.ToString();
            try
            {
                // With preview on and permitted, the old camera is stopped and awaited before
                // preview starts on the new index; with preview off, any capture is stopped.
                if (cbPreview.Checked)
                {
                    if (Globals.ThisAddIn.VideoPermit)
                    {
                        videoSourcePlayer.SignalToStop();
                        videoSourcePlayer.WaitForStop();
                        pbVideo1.Visible = true;
                        videoSourcePlayer.Visible = true;
                        panel2.Visible = false;
                        CameraPreview();
                        pbVideo1.Visible = false;
                    } 
                }
                else
                {
                    videoSourcePlayer.SignalToStop();
                    videoSourcePlayer.WaitForStop();
                }
            }
            catch { }
        }
        #endregion

        private void VideoLiveForm_Shown(object sender, EventArgs e)
        {
            // Focus moves to each device box and an A keystroke is queued after each;
            // SendKeys.Send does not wait for the keystroke to be processed.
            cbMicrophone.Focus();
            SendKeys.Send("{A}");

            cbVideo.Focus();
            SendKeys.Send("{A}");
        }
        /// <summary>
        /// Holds the address dialog used by both link handlers; a new instance is created for each
        /// click.
        /// </summary>
        ExternalLinkForm linkForm;
        /// <summary>
        /// Public, and set only by the two link handlers, so it tells a link-based start apart from
        /// a camera push.
        /// </summary>
        public bool UsesExternalLink = false;
        string linkAddress = string.Empty;
        private void externalLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The address entered is sent as LinkAddress in an otherwise identical start request;
            // no ffmpeg push and no watchdog follow.
            externalLink.LinkVisited = true;
            linkForm = new ExternalLinkForm();
            linkForm.TopMost = true;
            if (linkForm.ShowDialog() == DialogResult.OK)
            {
                linkAddress = linkForm.LinkAddress;
                Rain.Data.CallRet response = null;
                bool result = false;
                try
                {
                    bool res = false;
                    _BoardIdentity = Pot.PotServer.GetConnectedPotDevices(out res);

                    var req = new
                    {
                        Globals.ThisAddIn.ActiveUser.UserID,
                        Globals.ThisAddIn.ActiveUser.Auth,
                        Version = "1.5",
                        Language = Rain.ResourcesManager.CurrentUsedCultureName,
                        LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                        BoardIdentity = _BoardIdentity,
                        LiveType = 2,
                        LinkAddress = linkAddress
                    };

                    response = Utils.PostJSON("/api/lesson/live/start_live/", req);
                    if (response.OK)
                    {
                        JObject jres = JObject.Parse(response.Response);
                        int status = Convert.ToInt32(jres["Status"]);
                        string strRes = jres["Data"].ToString();
                        jres = JObject.Parse(strRes);
                        if (status / 100 == 2)
                        {
                            // Only the live ID is kept; CloseLive later sends it to end this
                            // stream.
                            _LiveID = (int)jres["live_id"];
                            result = true;
                        }
                        else if (jres.ContainsKey("msg"))
                        {
                            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBoxManager.Show_InvokeRequired(jres["msg"].ToString(),
                                       Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            }));
                        }
                    }
                    else
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBoxManager.Show_InvokeRequired(Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                                    Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, string.Format(Resources.startliveerror + ":{0}", ex.Message), Resources.String_GENERAL_PROMPT);
                    return;
                }
                // Server refusals and failed requests have already shown a message, so the form
                // stays open.
                if (!result) return;
                // Yes together with this flag marks a started stream that has no device push
                // behind it.
                UsesExternalLink = true;
                DialogResult = DialogResult.Yes;
            }
        }

        private void hdLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Sends a request identical, field for field, to externalLink_LinkClicked; only this
            // link's visibility differs, following the HDLive flag in ApplyResources.
            hdLink.LinkVisited = true;
            linkForm = new ExternalLinkForm();
            linkForm.TopMost = true;
            if (linkForm.ShowDialog() == DialogResult.OK)
            {
                linkAddress = linkForm.LinkAddress;
                Rain.Data.CallRet response = null;
                bool result = false;
                try
                {
                    bool res = false;
                    _BoardIdentity = Pot.PotServer.GetConnectedPotDevices(out res);

                    var req = new
                    {
                        Globals.ThisAddIn.ActiveUser.UserID,
                        Globals.ThisAddIn.ActiveUser.Auth,
                        Version = "1.5",
                        Language = Rain.ResourcesManager.CurrentUsedCultureName,
                        LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                        BoardIdentity = _BoardIdentity,
                        LiveType = 2,
                        LinkAddress = linkAddress
                    };

                    response = Utils.PostJSON("/api/lesson/live/start_live/", req);
                    if (response.OK)
                    {
                        JObject jres = JObject.Parse(response.Response);
                        int status = Convert.ToInt32(jres["Status"]);
                        string strRes = jres["Data"].ToString();
                        jres = JObject.Parse(strRes);
                        if (status / 100 == 2)
                        {
                            // As in the other link handler, only the live ID is kept for
                            // CloseLive.
                            _LiveID = (int)jres["live_id"];
                            result = true;
                        }
                        else if (jres.ContainsKey("msg"))
                        {
                            Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBoxManager.Show_InvokeRequired(jres["msg"].ToString(),
                                       Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            }));
                        }
                    }
                    else
                    {
                        Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBoxManager.Show_InvokeRequired(Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                                    Resources.String_GENERAL_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, string.Format(Resources.startliveerror + ":{0}", ex.Message), Resources.String_GENERAL_PROMPT);
                    return;
                }
                if (!result) return;
                // Gives the same result as the external link path: a started stream marked as
                // link-based.
                UsesExternalLink = true;
                DialogResult = DialogResult.Yes;
            }
        }
    }
}
