/*
 * Runs the live-streaming setup dialog. The user picks a microphone, hears it played back through
 * a level meter while adjusting its volume, and asks the server for permission to go live. On OK,
 * the server's start_live reply supplies a push URL and live id. An ffmpeg encoder is then started
 * on DirectShow input, and a timer watchdog restarts it whenever it exits. CloseLive reports
 * end_live and kills the encoder, and the _NormalTerminate and _Muted flags, read under a lock on
 * this form, keep the watchdog from restarting it. On Windows XP the code runs a helper script
 * first and uses a mixer for volume instead of Core Audio endpoints.
 */
namespace RainClassroom
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using NAudio.CoreAudioApi;
    using NAudio.Wave;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Rain;
    using Rain.Data;
    using Rain.Definations;
    using RainClassroom.Pot;
    using RainForms;    
    
    /// <summary>
    /// the <c>LiveForm</c> class.
    /// </summary>
    public partial class LiveForm : ShadowForm
    {
        /// <summary>
        /// Set by HandleXP; SetVolume, SetMute, SetCurrentVolume and GetCurrentVolume switch
        /// between the XP mixer and the Core Audio endpoint on it.
        /// </summary>
        private bool _IsXP = false;
        /// <summary>
        /// Scale for the XP mixer: slider 50 becomes (int)(65535 * 50 / 100) = 32767, and a mixer
        /// reading is divided by it to give a 0 to 1 fraction.
        /// </summary>
        private const float _MaxVolume = 0xFFFF;
        #region 字段
        /// <summary>
        /// The ffmpeg watching timer
        /// </summary>
        private System.Threading.Timer _FFMpegTimer = null;
        /// <summary>
        /// The live setting flag, if true, show some control
        /// </summary>
        private bool _LiveSetting = false;
        private float _CurrentVolume = 0;
        /// <summary>
        /// Stays -1 until start_live returns live_id; CloseLive sends it to end_live.
        /// </summary>
        private int _LiveID = -1;
        /// <summary>
        /// CloseLive returns its negation, so it reports success only once end_live has answered
        /// OK.
        /// </summary>
        private bool _IsOpen = true;
        /// <summary>
        /// Stops the watchdog from restarting the encoder after the lesson's live has ended.
        /// </summary>
        private bool _NormalTerminate = false;
        /// <summary>
        /// Set by SetMute on XP and cleared by SetCurrentVolume; while true the watchdog leaves the
        /// stopped encoder alone.
        /// </summary>
        private bool _Muted = false;
        /// <summary>
        /// False when no capture device name was found; btnOK then refuses to start and shows an
        /// error.
        /// </summary>
        private bool _HasMicrophone = true;

        /// <summary>
        /// Only when true does GetMicrophone look up a video device; otherwise _SeletedVideo stays
        /// empty and is passed to the encoder as it is.
        /// </summary>
        private bool _LiveVideo = false;
        /// <summary>
        /// Name of the chosen microphone: key into _DeviceHash and device name given to the
        /// encoder. A caller may set it before load so live-setting mode reselects it.
        /// </summary>
        public string _SelectedMicrophone = string.Empty;
        private string _SeletedVideo = string.Empty;
        /// <summary>
        /// device hash
        /// </summary>
        private Dictionary<string, NAudio.CoreAudioApi.MMDevice> _DeviceHash = new Dictionary<string, NAudio.CoreAudioApi.MMDevice>();

        /// <summary>
        /// Created once in the constructor and shown, non-modal, each time the server denies
        /// permission.
        /// </summary>
        private PermissionForm _PermissionForm = null;
        /// <summary>
        /// Gate that btnOK waits on before starting the encoder; opened when the XP script prints
        /// its done line, or at once on other systems or if the script cannot run.
        /// </summary>
        private bool _Completed = false;
        /// <summary>
        /// Identities of connected devices from PotServer, sent with both the permission check and
        /// start_live.
        /// </summary>
        private string[] _BoardIdentity;

        /// <summary>
        /// Encoder process the watchdog checks; null means it is looked up again on the next tick.
        /// </summary>
        private Process _FFMpegProc = null;
        private WaveInEvent _WaveIn = null;
        private BufferedWaveProvider bwp = null;
        private WaveOut _WaveOut = null;
        /// <summary>
        /// Microphone snapshot taken at load in live-setting mode; btnOK restarts the encoder only
        /// when the current choice differs from it.
        /// </summary>
        private string selectedMicrophone = string.Empty;
        /// <summary>
        /// Push URL from start_live; StartFFmpeg does nothing while it is empty.
        /// </summary>
        private string _StartLive = string.Empty;

        /// <summary>
        /// When false, no playback is created, the level handler is never attached, and
        /// GetMicrophone hides the meter controls.
        /// </summary>
        private static bool NeedWaveOut = true;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveForm"/> class.
        /// </summary>
        public LiveForm()
        {
            this.InitializeComponent();
            Application.EnableVisualStyles();
            // One permission form serves every CheckPermission call on this instance.
            this._PermissionForm= new PermissionForm();
        }

        /// <summary>
        /// Opens the form in live-setting mode for use during a running live: the stored microphone
        /// is reselected, no preview starts, and OK restarts the encoder only if the microphone
        /// changed.
        /// </summary>
        public LiveForm(bool liveSetting)
            : this()
        {
            this._LiveSetting = true;
        }

        /// <summary>
        /// close live
        /// </summary>
        public bool CloseLive()
        {
            // Any exception from the request or the kills is swallowed, and the method then
            // returns false unless _IsOpen was already cleared.
            try
            {
                var obj = new
                {
                    UserID = Globals.ThisAddIn.ActiveUser.UserID,
                    Auth = Globals.ThisAddIn.ActiveUser.Auth,
                    Version = "1.5",
                    Locale = ResourcesManager.CurrentUsedCultureName,
                    LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                    LiveID = this._LiveID
                };

                // Only the transport result is checked; the body of the end_live reply is not
                // read.
                var result = Utils.PostJSON("/api/lesson/live/end_live/", obj);

                if (result.OK)
                {
                    // This is set before the encoder processes are killed, so a watchdog tick
                    // between the kill and CloseTimer does not start a new encoder. It is set under
                    // the watchdog's lock, so a tick already past its check ends first and the
                    // encoder it started is killed below.
                    lock (this)
                    {
                        this._NormalTerminate = true;
                    }
                    // Every ffmpeg process FFmpeg.GetProcesses reports is killed, not only
                    // _FFMpegProc; a kill that throws, as for an already exited process, is
                    // ignored.
                    Process[] ff = FFmpeg.GetProcesses();
                    foreach (var v in ff)
                    {
                        try
                        {
                            v.Kill();
                        }
                        catch (Exception)
                        {
                        }
                    }

                    this._IsOpen = false;
                    // Stops further watchdog ticks after the encoder is gone.
                    this.CloseTimer();
                }
            }
            catch (Exception)
            {
            }

            // True only after a successful end_live; a failed call leaves the live open and
            // returns false.
            return !this._IsOpen;
        }
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // Closing through the picture also unsubscribes here; OnClosing removes the handler
            // again, which is harmless for an event delegate.
            ResourcesManager.CultureChanged -= new EventHandler(ResourcesManager_CultureChanged);
            this.DialogResult = DialogResult.OK;
        }
        #region 初始化
        /// <summary>
        /// the <c>Init</c> method.
        /// </summary>
        private void Init()
        {
            // Order matters: GetMicrophone fills _DeviceHash and the selection, and HandleXP sets
            // _IsXP, before GetCurrentVolume reads either. A volume of 0.42 puts the slider and
            // label at 42.
            try
            {
                this.GetMicrophone();
                this.HandleXP();
                float volume = this.GetCurrentVolume();
                this.trackBar1.Value = (int)(volume * 100);
                this.lblVolume.Text = this.trackBar1.Value.ToString();
                this.SetVolumnImg(this.trackBar1.Value);
            }
            catch (Exception)
            {
            } 
        }

        private void HandleXP()
        {
            try
            {
                var osVersionInfo = Environment.OSVersion;
                // Windows NT version 5.1 is the only case treated as XP.
                bool isXP = (osVersionInfo.Platform == PlatformID.Win32NT)
                            && (osVersionInfo.Version.Major == 5)
                            && (osVersionInfo.Version.Minor == 1);
                this._IsXP = isXP;
                if (isXP)
                {
                    // Runs fixff.cmd from the folder above the ffmpeg path, hidden, with its
                    // output redirected so P_OutputDataReceived can watch for the done line.
                    ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(Config.Instance.FFmpegPath, "..", "fixff.cmd"));
                    psi.CreateNoWindow = true;
                    psi.UseShellExecute = false;
                    psi.RedirectStandardOutput = true;
                    psi.WorkingDirectory = Path.Combine(Config.Instance.FFmpegPath, "..");
                    using (var p = new Process())
                    {
                        p.StartInfo = psi;
                        p.Start();
                        // The handler is attached before BeginOutputReadLine so no line is missed;
                        // lines arrive on a background thread.
                        p.OutputDataReceived += new DataReceivedEventHandler(P_OutputDataReceived);
                        p.BeginOutputReadLine();
                    }
                }
                else
                {
                    // Without the XP script there is nothing to wait for, so the gate opens at
                    // once.
                    this._Completed = true;
                }
            }
            catch (Exception)
            {
                // If the script cannot start, the gate still opens so btnOK does not wait forever.
                this._Completed = true;
            }
         
        }

        /// <summary>
        /// the <c>trackBar1_Scroll</c> ventgandler.
        /// </summary>
        /// <param name="sender">
        /// the <see cref="object"/> object.
        /// </param>
        /// <param name="e">
        /// the <see cref="EventArgs"/> object.
        /// </param>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            int pos = this.trackBar1.Value;
            this.SetVolumnImg(pos);
            this.lblVolume.Text = pos.ToString();
            // SetVolume takes 0 to 100 and divides by 100 for the endpoint, or scales by
            // _MaxVolume on XP.
            this.SetVolume(pos);
        }

        /// <summary>
        /// the <c>GetMicrophone</c> method.
        /// </summary>
        private void GetMicrophone()
        {
            ///add audio
            List<string> ds = new List<string>();
            try
            {
                ArrayList arl;
                string err;
                // DirectShow capture device names are collected first; they become the combo box
                // items and the encoder's device names.
                DeveiceUtils.GetDevicesOfCat(RainClassroom.DeviceEnum.AudioInputDevice, out arl, out err);
                foreach (var a in arl)
                {
                    ds.Add(((DsDevice)a).Name);
                }

                if (_LiveVideo)
                {
                    DeveiceUtils.GetDevicesOfCat(RainClassroom.DeviceEnum.VideoInputDevice, out arl, out err);
                    foreach (var a in arl)
                    {
                        // Each found video device overwrites the previous one, so the last one
                        // listed is used.
                        _SeletedVideo = ((DsDevice)a).Name;
                    }
                }
            }
            catch (Exception)
            {

            }

            try
            {
                var deviceEnum = new MMDeviceEnumerator();

                // Only active Core Audio capture endpoints are listed.
                MMDeviceCollection inputDevices = deviceEnum.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
                List<MMDevice> devices = new List<MMDevice>();
                foreach (var v in inputDevices)
                {
                    devices.Add(v);
                }

                // Names and endpoints are paired by position. With 3 names and 2 endpoints, the
                // third name gets no entry, so GetDevice returns null for it and volume calls do
                // nothing.
                for (int i = 0; i < ds.Count; i++)
                {
                    if (devices.Count > i)
                    {
                        this._DeviceHash[ds[i]] = devices[i];
                    }
                }

                // The level meter is shown only when the Core Audio listing succeeded.
                this.volumeBar.Visible = true;
                this.imgVolume.Visible = true;

            }
            catch (Exception)
            {
                this.volumeBar.Visible = false;
                this.imgVolume.Visible = false;
                this.lblTesting.Visible = false;
            }
            finally
            {
                // With no device, a placeholder text is bound instead, OK is disabled and
                // _HasMicrophone is cleared.
                if (ds.Count == 0)
                {
                    if (ResourcesManager.CurrentUsedCultureName.ToLower() == "zh-cn")
                    {
                        ds.Add("没有检测到麦克风");
                    }
                    else
                    {
                        ds.Add("No microphone tested");
                    }
                    
                    lblNoDevice.Visible = true;
                    lblHelp.Visible = true;
                    lblTesting.Visible = false;
                    _HasMicrophone = false;
                    btnOK.Enabled = false;
                    // Binding raises SelectedIndexChanged, so the placeholder becomes
                    // _SelectedMicrophone; it has no _DeviceHash entry, so volume calls ignore it.
                    cbMicrophone.DataSource = ds;
                    imgVolume.Image = RainData.Properties.Resources.volume1;
                }
                else
                {
                    // Binding raises SelectedIndexChanged, which overwrites _SelectedMicrophone
                    // with the first device, so the stored microphone is kept before.
                    string storedMicrophone = this._SelectedMicrophone;
                    cbMicrophone.DataSource = ds;

                    if (_LiveSetting)
                    {
                        // IndexOf gives -1 if the stored name is gone. The selection is then
                        // cleared, the change handler returns early, and _SelectedMicrophone keeps
                        // the first device set by the binding.
                        cbMicrophone.SelectedIndex = ds.IndexOf(storedMicrophone);
                        // Snapshot compared in btnOK to decide whether the encoder must restart.
                        this.selectedMicrophone = this._SelectedMicrophone;
                    }
                    imgVolume.Image = RainData.Properties.Resources.volume2;
                    lblNoDevice.Visible = false;
                    lblHelp.Visible = false;
                    
                    // The testing hint appears only when at least one name was paired with an
                    // endpoint.
                    if ((this._DeviceHash != null) && (this._DeviceHash.Count > 0))
                    {
                        lblTesting.Visible = true;
                    }
                }
            }

            // Applied after everything above, so it overrides whatever visibility was set for the
            // meter controls.
            if (!NeedWaveOut)
            {
                this.volumeBar.Visible = false;
                this.imgVolume.Visible = false;
                this.lblTesting.Visible = false;
                this.lblHelp.Visible = false;
            }
        }


        /// <summary>
        /// set volume img
        /// </summary>
        /// <param name="volume">
        /// the <see cref="int"/> volume
        /// </param>
        private void SetVolumnImg(int volume)
        {
            try
            {
                // Slider 0 to 20 shows sound1, 21 to 80 sound2, above 80 sound3; for example, 80
                // gives sound2 and 81 gives sound3.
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
            catch (Exception)
            {
            }
        }

        private void cbMicrophone_SelectedIndexChanged(object sender, EventArgs e)
        {
            // -1 occurs while the list is rebound or the selection is cleared; nothing is changed
            // then.
            if (cbMicrophone.SelectedIndex == -1)
            {
                return;
            }

            // The data source is a list of strings, so SelectedValue is the device name itself.
            this._SelectedMicrophone = cbMicrophone.SelectedValue.ToString();

            // Preview runs only in normal mode: the endpoint is unmuted and capture restarts, with
            // the combo position used as the WaveIn device number.
            if (!this._LiveSetting)
            {
                var d = GetDevice();

                if (d != null)
                {
                    d.AudioEndpointVolume.Mute = false;
                }

                this.WaveIn(cbMicrophone.SelectedIndex);
            }
        }

        private MMDevice GetDevice()
        {
            try
            {
                // A name missing from the hash throws KeyNotFoundException, which is turned into
                // null.
                return _DeviceHash[this._SelectedMicrophone];
            }
            catch (Exception)
            {
            }

            return null;
        }

        private void ApplyResources()
        {
            // Reapplies the current culture's resources to every control; Invoke runs it on the UI
            // thread because CultureChanged may be raised elsewhere.
            MethodInvoker mi = () =>
                {
                    ComponentResourceManager resources = new ComponentResourceManager(typeof(LiveForm));
                    ((ISupportInitialize)this.pictureBox1).BeginInit();
                    this.panel1.SuspendLayout();
                    ((ISupportInitialize)this.imgVolume).BeginInit();
                    ((ISupportInitialize)this.trackBar1).BeginInit();
                    ((ISupportInitialize)this.pbSound).BeginInit();
                    this.SuspendLayout();
                    //
                    // pictureBox1
                    //
                    resources.ApplyResources(this.pictureBox1, "pictureBox1");
                    this.pictureBox1.Name = "pictureBox1";
            
                    resources.ApplyResources(this.panel1, "panel1");
                    this.panel1.Name = "panel1";
                    resources.ApplyResources(this.lblHelp, "lblHelp");
                    this.lblHelp.Name = "lblHelp";
                    resources.ApplyResources(this.lblNoDevice, "lblNoDevice");
                    this.lblNoDevice.Name = "lblNoDevice";
                    resources.ApplyResources(this.lblTesting, "lblTesting");
                    this.lblTesting.Name = "lblTesting";
                    resources.ApplyResources(this.imgVolume, "imgVolume");
                    this.imgVolume.Name = "imgVolume";
                    resources.ApplyResources(this.volumeBar, "volumeBar");
                    this.volumeBar.Name = "volumeBar";
                    // The resource holds the designer text for lblVolume, so the live volume
                    // number is saved and put back.
                    string volumeText = this.lblVolume.Text;
                    resources.ApplyResources(this.lblVolume, "lblVolume");
                    this.lblVolume.Name = "lblVolume";
                    this.lblVolume.Text = volumeText;
                    resources.ApplyResources(this.trackBar1, "trackBar1");
                    this.trackBar1.Name = "trackBar1";
                    resources.ApplyResources(this.pbSound, "pbSound");
                    this.pbSound.Name = "pbSound";
                    resources.ApplyResources(this.label2, "label2");
                    this.label2.Name = "label2";
                    resources.ApplyResources(this.cbMicrophone, "cbMicrophone");
                    this.cbMicrophone.Name = "cbMicrophone";
                    resources.ApplyResources(this.label1, "label1");
                    this.label1.Name = "label1";
                    resources.ApplyResources(this.btnOK, "btnOK");
                    this.btnOK.Name = "btnOK";
                    resources.ApplyResources(this.label4, "label4");
                    this.label4.Name = "label4";
                    
                    // "$this" holds the form's own resources, such as its title.
                    resources.ApplyResources(this, "$this");
                    ((ISupportInitialize)this.pictureBox1).EndInit();
                    this.panel1.ResumeLayout(false);
                    this.panel1.PerformLayout();
                    ((ISupportInitialize)this.imgVolume).EndInit();
                    ((ISupportInitialize)this.trackBar1).EndInit();
                    ((ISupportInitialize)this.pbSound).EndInit();
                    this.ResumeLayout(false);
                    this.PerformLayout();
                };
            this.Invoke(mi);           
        }

        /// <summary>
        /// check permission
        /// </summary>
        public int CheckPermission(ref string noPermissionMessage)
        {
            // Result codes: 0 when the request fails or the server status is not 2xx, 1 when
            // permitted, 2 when denied.
            int hasPermission = 0;

            CallRet result = null;
            try
            {
                var b = false;
                // The out flag from PotServer is not used.
                this._BoardIdentity = PotServer.GetConnectedPotDevices(out b);
                var obj = new
                {
                    UserID = Globals.ThisAddIn.ActiveUser.UserID,
                    Auth = Globals.ThisAddIn.ActiveUser.Auth,
                    Version = "1.5",
                    Locale = ResourcesManager.CurrentUsedCultureName,
                    LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                    PotType = 1,
                    DeviceIdentity = this._BoardIdentity
                };

                // The logged request is rebuilt from the fields other than Auth.
                Globals.ThisAddIn.log(string.Format("Check permission request:{0}",
                        JsonConvert.SerializeObject(new { obj.UserID, obj.Version, obj.Locale, obj.LessonID, obj.PotType, obj.DeviceIdentity })),
                        LogLevel.Development);
                result = Utils.PostJSON("/api/lesson/pc_check_permission", obj);
                if (result.OK)
                {
                    JObject jres = JObject.Parse(result.Response);
                    int statusCode = Convert.ToInt32(jres["Status"]);
                    // Data is a nested object, so it is turned back into text and parsed on its
                    // own.
                    jres = JObject.Parse(jres["Data"].ToString());
                    // Integer division accepts 200 to 299: 204 / 100 = 2, while 302 / 100 = 3 goes
                    // to the else branch.
                    if (statusCode / 100 == 2)
                    {
                        //have permission
                        if ((bool)jres["HasPermission"])
                        {
                            hasPermission = 1;
                        }
                        else
                        {
                            hasPermission = 2;
                            // The form is shown before its text is set, and it stays open after
                            // this method returns 2.
                            this._PermissionForm.StartPosition = FormStartPosition.CenterScreen;
                            this._PermissionForm.TopMost = true;
                            this._PermissionForm.Show();
                            this._PermissionForm.SetText((string)jres["NoPermissionMessage"]);
                        }
                    }
                    else
                    {
                        if (jres.ContainsKey("NoPermissionMessage"))
                        {
                            // The ref message is filled only for a non-2xx status that carries
                            // NoPermissionMessage; otherwise it keeps the caller's value.
                            noPermissionMessage = (string)jres["NoPermissionMessage"];
                        }                       
                    }
                }
                else
                {
                    // A transport failure shows the retry message through the add-in dispatcher
                    // and returns 0.
                    Globals.ThisAddIn.Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                                                  RainData.Properties.Resources.String_GENERAL_ERROR,
                                                  MessageBoxButtons.OK,
                                                  MessageBoxIcon.Error,
                                                  MessageBoxDefaultButton.Button1);
                    }));
                   
                }
            }
            catch(Exception e)
            {
                // Parse errors and missing fields also land here, so they show the same retry
                // message and return 0.
                Globals.ThisAddIn.log(string.Format("Check permission error:{0}",
                        e.ToString()),
                        LogLevel.Development);

                MethodInvoker act = () =>
                {
                   
                    MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                                                  RainData.Properties.Resources.String_GENERAL_ERROR,
                                                  MessageBoxButtons.OK,
                                                  MessageBoxIcon.Error,
                                                  MessageBoxDefaultButton.Button1);
                };
                Globals.ThisAddIn.Dispatcher.Invoke(act);
            }

            // The response is logged only when permission was not granted; result is still null if
            // the failure came before the request.
            if (hasPermission == 0 || hasPermission == 2)
            {
                Globals.ThisAddIn.log(string.Format("Check permission response:{0}",
                        JsonConvert.SerializeObject(result)),
                        LogLevel.Development);
            }

            return hasPermission;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // In live-setting mode no new live is requested: every ffmpeg process is killed and
            // the encoder is restarted on the stored URL with the new microphone.
            if (this._LiveSetting)
            {
                if (this.selectedMicrophone != this._SelectedMicrophone)
                {
                    this.CloseFFmpeg();
                    this.StartFFmpeg();
                }
                this.DialogResult = DialogResult.OK;
                return;
            }
            if (!this._HasMicrophone)
            {
                MessageBox.Show(this, RainData.Properties.Resources.startliveerror, RainData.Properties.Resources.String_GENERAL_PROMPT);
                return;
            }

            bool startLive = false;
            CallRet result = null;
            try
            {
                bool ret = false;
                // The out flag from PotServer is not used.
                this._BoardIdentity = PotServer.GetConnectedPotDevices(out ret);
                var obj = new
                {
                    UserID = Globals.ThisAddIn.ActiveUser.UserID,
                    Auth = Globals.ThisAddIn.ActiveUser.Auth,
                    Version = "1.5",
                    Locale = ResourcesManager.CurrentUsedCultureName,
                    LessonID = Globals.ThisAddIn.ActiveLesson.ID,
                    DeviceIdentity = this._BoardIdentity
                };

                result = Utils.PostJSON("/api/lesson/live/start_live/", obj);
                if (result.OK)
                {
                    JObject jres = JObject.Parse(result.Response);
                    int statusCode = Convert.ToInt32(jres["Status"]);
                    string strJres = jres["Data"].ToString();
                    jres = JObject.Parse(strJres);
                    if (statusCode / 100 == 2)
                    {
                        //找推流地址
                        string url = (string)jres["live_urls"];
                        // A missing or non-numeric live_id throws here and is reported by the
                        // catch below.
                        this._LiveID = (int)jres["live_id"];
                        this._StartLive = url;
                        // An empty URL leaves startLive false, so the dialog stays open with no
                        // message.
                        if (!string.IsNullOrEmpty(url))
                        {
                            // Blocks the UI thread in 50 ms steps until the XP script finishes;
                            // the flag is set from the output-reading thread.
                            while (!this._Completed)
                            {
                                System.Threading.Thread.Sleep(50);
                            }

                            // The video name may be empty, since _LiveVideo controls whether it
                            // was filled.
                            FFmpeg.Create().WithSource("Directshow")
                                                   .WithDest(url)
                                                   .Push(_SeletedVideo, _SelectedMicrophone);
                            // First watchdog tick after 10000 ms and then every 1000 ms, giving
                            // the encoder time to start before it is checked.
                            _FFMpegTimer = new System.Threading.Timer(CallBack, null, 10000, 1000);
                            startLive = true;
                        }
                    }
                    else
                    {
                        // A non-2xx status without a "msg" key shows nothing.
                        if (jres.ContainsKey("msg"))
                        {
                            MethodInvoker act = () =>
                            {
                                MessageBoxManager.Show_InvokeRequired(jres["msg"].ToString(),
                                     RainData.Properties.Resources.String_GENERAL_ERROR,
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Error,
                                     MessageBoxDefaultButton.Button1);
                            };
                            Globals.ThisAddIn.Dispatcher.Invoke(act);                             
                        }
                    }
                }
                else
                {
                    MethodInvoker act = () =>
                    {
                        MessageBoxManager.Show_InvokeRequired(RainData.Properties.Resources.String_SERVER_ERRORMSG_COMMUNICATEFAILED_RETRY,
                                                  RainData.Properties.Resources.String_GENERAL_ERROR,
                                                  MessageBoxButtons.OK,
                                                  MessageBoxIcon.Error,
                                                  MessageBoxDefaultButton.Button1);
                    };
                    Globals.ThisAddIn.Dispatcher.Invoke(act);
                }
            }
            catch (Exception ex)
            {
                // The log includes the raw response, which is null when the failure came before
                // the request.
                Globals.ThisAddIn.log(string.Format("Start live error,Exception:{0},Json:{1}",
                        ex.ToString(),
                        JsonConvert.SerializeObject(result)),
                        LogLevel.Development);

                MessageBox.Show(this,
                    string.Format(RainData.Properties.Resources.startliveerror + ":{0}", ex.Message),
                    RainData.Properties.Resources.String_GENERAL_PROMPT);
            }

            // On failure the dialog stays open so the user can retry.
            if (!startLive)
            {
                return;
            }

            //成功推流
            this.DialogResult = DialogResult.Yes;
        }

        /// <summary>
        /// Synchronized locks this instance, the same lock CloseLive and SetMute take, so
        /// thread-pool ticks run one at a time and never interleave with those flag changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void CallBack(object state)
        {
            // Once CloseLive has ended the lesson, or while SetMute has stopped the encoder on XP,
            // the watchdog does not restart the encoder even if the timer is still running.
            if (this._NormalTerminate || this._Muted)
            {
                return;
            }

            // The first ffmpeg process of this program is adopted as the encoder. StartFFmpeg
            // clears this field, so the process is looked up again on the next tick after each
            // restart.
            if (this._FFMpegProc == null)
            {
                Process[] ff = FFmpeg.GetProcesses();
                // The first process FFmpeg.GetProcesses reports is adopted, whichever one it is.
                if (ff != null && ff.Length != 0)
                {
                    this._FFMpegProc = ff[0];
                }
            }

            // No process found, or the adopted one has exited, means the encoder is restarted,
            // provided _StartLive is set.
            if (this._FFMpegProc == null || this._FFMpegProc.HasExited)
            {
                this.StartFFmpeg();
            }
        }

        void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Only an exact match of the whole line opens the gate.
            if (e.Data == "-- done. --")
            {
                this._Completed = true;
            }
        }

        #endregion

        private void LiveForm_Load(object sender, EventArgs e)
        {
            // Init runs before the resources are applied and before LiveSetting hides the preview
            // controls.
            Init();
            ApplyResources();
            // The culture handler is subscribed on every load and removed when the form closes.
            ResourcesManager.CultureChanged += new EventHandler(ResourcesManager_CultureChanged);
            // Live-setting mode hides the meter, help, testing and no-device controls after Init
            // has set them.
            if (this._LiveSetting)
            {
                this.LiveSetting();
            }
        }

        private void ResourcesManager_CultureChanged(object sender, EventArgs e)
        {
            ApplyResources();
        }

        private void WaveIn(int deviceNumber)
        {
            try
            {
                // The old capture is detached before it is stopped, so late buffers do not reach
                // the new playback.
                if (this._WaveIn != null)
                {
                    this._WaveIn.DataAvailable -= new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
                    this._WaveIn.StopRecording();
                    this._WaveIn.Dispose();
                }

                // 8 kHz, 16-bit mono is 16000 bytes per second, two bytes per sample as the level
                // loop expects.
                this._WaveIn = new WaveInEvent
                {
                    WaveFormat = new NAudio.Wave.WaveFormat(8000, 16, 1)
                };
                this._WaveIn.DeviceNumber = deviceNumber;

                this._WaveIn.StartRecording();

                // Playback is rebuilt after capture starts; WaveOut also attaches the data
                // handler, so the handler is only attached when NeedWaveOut is true.
                this.WaveOut();

            }
            catch (Exception)
            {
            }
        }

        private void WaveOut()
        {
            // The previous player is stopped and disposed before a new one replaces it.
            if (this._WaveOut != null)
            {
                this._WaveOut.Stop();
                this._WaveOut.Dispose();
            }

            if (this.bwp != null)
            {
                this.bwp.ClearBuffer();
            }

            if (LiveForm.NeedWaveOut)
            {
                // The buffer uses the capture format, so samples are played back unchanged.
                this.bwp = new BufferedWaveProvider(this._WaveIn.WaveFormat);
                // When playback falls behind, extra samples are dropped instead of raising an
                // error.
                this.bwp.DiscardOnBufferOverflow = true;

                this._WaveOut = new WaveOut();
                this._WaveOut.Init(this.bwp);
                this._WaveOut.Play();
                this._WaveIn.DataAvailable += new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
            }
        }

        private void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                // WaveInEvent raises this on a background thread; Invoke blocks until the UI
                // thread has handled the same buffer.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(
                        () =>
                        {
                            this.waveIn_DataAvailable(sender, e);
                        }
                        ));
                    return;
                }
                // At slider 0 the meter reads zero and samples are neither played nor measured.
                if (this.trackBar1.Value == 0)
                {
                    this.volumeBar.Repaint(0, 7, true);
                    return;
                }
                this.bwp.AddSamples(e.Buffer, 0, e.BytesRecorded);
                int largeValue = 0x7FFF;
                short ilValue = 0;
                int ilSum = 0;
                // Each pair of bytes is one 16-bit sample.
                for (int i = 0; i < e.BytesRecorded; i+=2)
                {
                    byte[] lobyte = new byte[2];
                    lobyte[0] = e.Buffer[i];
                    lobyte[1] = e.Buffer[i + 1];
                    // Math.Abs(-32768) overflows a short, so that sample counts as 32767.
                    if (BitConverter.ToInt16(lobyte, 0) == short.MinValue)
                    {
                        ilSum += largeValue;
                    }
                    else
                    {
                        ilSum += Math.Abs(BitConverter.ToInt16(lobyte, 0));
                    }
                }
                // Mean absolute amplitude as a share of 32767, times 500. For 800 bytes of 400
                // samples at 3277 each: 1310800 * 500 / (400 * 32767) is about 50.
                ilValue = (short)((ilSum * 500.0) / (e.BytesRecorded / 2 * largeValue));
                // Any mean amplitude at or above one fifth of full scale reads 100.
                if (ilValue >= 100)
                {
                    ilValue = 100;
                }
                this.volumeBar.Repaint(ilValue, 7, true);
            }
            catch (Exception)
            {
                
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing releases the culture handler, capture, playback and the buffer. The encoder
            // and watchdog timer are not touched here.
            ResourcesManager.CultureChanged -= new EventHandler(ResourcesManager_CultureChanged);
            base.OnClosing(e);
            // Calls the parameterless private Dispose below, not the designer's Dispose(bool), so
            // only the audio objects are released here.
            this.Dispose();
        }

        /// <summary>
        /// Releases capture, playback and the buffer in that order; any exception stops the
        /// sequence and is ignored.
        /// </summary>
        private void Dispose()
        {
            try
            {
                if (this._WaveIn != null)
                {
                    this._WaveIn.DataAvailable -= new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
                    this._WaveIn.StopRecording();
                    this._WaveIn.Dispose();
                }

                if (this._WaveOut != null)
                {
                    this._WaveOut.Stop();
                    this._WaveOut.Dispose();
                }

                if (this.bwp != null)
                {
                    this.bwp.ClearBuffer();
                }
            }
            catch (Exception)
            {
            }
        }

        private void CloseTimer()
        {
            if (this._FFMpegTimer != null)
            {
                // Change(-1, -1) stops any further ticks before the timer is disposed.
                this._FFMpegTimer.Change(-1, -1);
                this._FFMpegTimer.Dispose();
            }
        }
    }
}
