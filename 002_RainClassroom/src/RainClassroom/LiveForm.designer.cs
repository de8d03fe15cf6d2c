namespace RainClassroom
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using Rain.Definations;

    partial class LiveForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">if set to <b>true</b> means manual clean.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        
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
                    if (string.IsNullOrEmpty(this._SelectedMicrophone))
                    {
                        return;
                    }
                    if (!_DeviceHash.ContainsKey(_SelectedMicrophone))
                    {
                        return;
                    }
                    this._DeviceHash[_SelectedMicrophone].AudioEndpointVolume.MasterVolumeLevelScalar = volumeSize / 100f;
                }

            }
            catch (Exception)
            {
            }
        }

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
                        this._Muted = true;
                    }
                    this.CloseFFmpeg();
                }
                else
                {
                    if (string.IsNullOrEmpty(this._SelectedMicrophone))
                    {
                        return false;
                    }
                    if (!_DeviceHash.ContainsKey(_SelectedMicrophone))
                    {
                        return false;
                    }
                    this._DeviceHash[_SelectedMicrophone].AudioEndpointVolume.Mute = true;
                }

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        
        private PictureBox imgVolume;

        private VolumeBar volumeBar;

        private void LiveSetting()
        {
            try
            {
                this.imgVolume.Visible = false;
                this.volumeBar.Visible = false;
                this.lblNoDevice.Visible = false;
                this.lblHelp.Visible = false;
                this.lblTesting.Visible = false;
            }
            catch (Exception)
            {
            }
        }

        private void CloseFFmpeg()
        {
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
                v.Dispose();
            }
            Globals.ThisAddIn.log("LiveForm Close FFmpeg", LogLevel.Development);
        }

        private void StartFFmpeg()
        {
            if (!string.IsNullOrEmpty(this._StartLive))
            {
                FFmpeg.Create().WithSource("Directshow")
                                                   .WithDest(_StartLive)
                                                   .Push(_SeletedVideo, _SelectedMicrophone);
                this._FFMpegProc = null;
                Globals.ThisAddIn.log("LiveForm Start FFmpeg", LogLevel.Development);
            }
        }

        public bool SetCurrentVolume()
        {
            try
            {

                if (_IsXP)
                {
                    this.StartFFmpeg();
                    this._Muted = false;
                }
                else
                {
                    _DeviceHash[_SelectedMicrophone].AudioEndpointVolume.Mute = false;
                }


                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        private float GetCurrentVolume()
        {
            try
            {
                if (_IsXP)
                {
                    return InputWaveStreamVolumeControl.MixerState.GetVolume() / _MaxVolume;
                }

                if (string.IsNullOrEmpty(this._SelectedMicrophone))
                {
                    return 0f;
                }

                if (!_DeviceHash.ContainsKey(_SelectedMicrophone))
                {
                    return 0f;
                }

                return this._DeviceHash[_SelectedMicrophone].AudioEndpointVolume.MasterVolumeLevelScalar;
            }
            catch (Exception)
            {
            }
            return 0f;
        }


        private LinkLabel lblHelp;

        private Label lblNoDevice;

        private Label lblTesting;
        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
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
            this.volumeBar = new RainClassroom.VolumeBar();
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
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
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
            this.lblHelp.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(150)))), ((int)(((byte)(245)))));
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.TabStop = true;
            // 
            // lblNoDevice
            // 
            resources.ApplyResources(this.lblNoDevice, "lblNoDevice");
            this.lblNoDevice.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(155)))), ((int)(((byte)(155)))), ((int)(((byte)(155)))));
            this.lblNoDevice.Name = "lblNoDevice";
            // 
            // lblTesting
            // 
            resources.ApplyResources(this.lblTesting, "lblTesting");
            this.lblTesting.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            this.lblTesting.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(155)))), ((int)(((byte)(155)))), ((int)(((byte)(155)))));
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
            this.lblVolume.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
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
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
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
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label1.Name = "label1";
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(150)))), ((int)(((byte)(245)))));
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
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
        #endregion
    }
}
