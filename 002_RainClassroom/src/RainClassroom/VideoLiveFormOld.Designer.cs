namespace RainClassroom
{
    partial class VideoLiveFormOld
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoLiveFormOld));
            this.btnOK = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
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
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbVideo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbSound)).BeginInit();
            this.videoSourcePlayer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbVideo1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbClose)).BeginInit();
            this.SuspendLayout();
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
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(248, 248, 248);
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
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            this.panel2.Controls.Add(this.pbVideo);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // pbVideo
            // 
            this.pbVideo.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            resources.ApplyResources(this.pbVideo, "pbVideo");
            this.pbVideo.Name = "pbVideo";
            this.pbVideo.TabStop = false;
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label8.Name = "label8";
            // 
            // cbPreview
            // 
            resources.ApplyResources(this.cbPreview, "cbPreview");
            this.cbPreview.Name = "cbPreview";
            this.cbPreview.UseVisualStyleBackColor = true;
            this.cbPreview.CheckedChanged += new System.EventHandler(this.cbPreview_CheckedChanged);
            // 
            // cbVideo
            // 
            resources.ApplyResources(this.cbVideo, "cbVideo");
            this.cbVideo.FormattingEnabled = true;
            this.cbVideo.Name = "cbVideo";
            this.cbVideo.SelectedIndexChanged += new System.EventHandler(this.cbVideo_SelectedIndexChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label7.Name = "label7";
            // 
            // outputBar
            // 
            resources.ApplyResources(this.outputBar, "outputBar");
            this.outputBar.Name = "outputBar";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label6.Name = "label6";
            // 
            // cbOutput
            // 
            resources.ApplyResources(this.cbOutput, "cbOutput");
            this.cbOutput.Name = "cbOutput";
            this.cbOutput.UseVisualStyleBackColor = true;
            this.cbOutput.CheckedChanged += new System.EventHandler(this.cbOutput_CheckedChanged);
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            resources.ApplyResources(this.label5, "label5");
            this.label5.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label5.Name = "label5";
            // 
            // inputBar
            // 
            resources.ApplyResources(this.inputBar, "inputBar");
            this.inputBar.Name = "inputBar";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label3.Name = "label3";
            // 
            // lblVolume
            // 
            resources.ApplyResources(this.lblVolume, "lblVolume");
            this.lblVolume.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.lblVolume.Name = "lblVolume";
            // 
            // trackBar1
            // 
            resources.ApplyResources(this.trackBar1, "trackBar1");
            this.trackBar1.LargeChange = 1;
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
            // videoSourcePlayer
            // 
            this.videoSourcePlayer.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            this.videoSourcePlayer.BorderColor = System.Drawing.Color.FromArgb(248, 248, 248);
            this.videoSourcePlayer.Controls.Add(this.pbVideo1);
            resources.ApplyResources(this.videoSourcePlayer, "videoSourcePlayer");
            this.videoSourcePlayer.Name = "videoSourcePlayer";
            this.videoSourcePlayer.VideoSource = null;
            // 
            // pbVideo1
            // 
            this.pbVideo1.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            resources.ApplyResources(this.pbVideo1, "pbVideo1");
            this.pbVideo1.Name = "pbVideo1";
            this.pbVideo1.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label4.Name = "label4";
            // 
            // pbClose
            // 
            resources.ApplyResources(this.pbClose, "pbClose");
            this.pbClose.Name = "pbClose";
            this.pbClose.TabStop = false;
            this.pbClose.Click += new System.EventHandler(this.pbClose_Click);
            // 
            // externalLink
            // 
            this.externalLink.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.externalLink, "externalLink");
            this.externalLink.LinkColor = System.Drawing.Color.FromArgb(80, 150, 245);
            this.externalLink.Name = "externalLink";
            this.externalLink.TabStop = true;
            this.externalLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.externalLink_LinkClicked);
            // 
            // hdLink
            // 
            this.hdLink.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.hdLink, "hdLink");
            this.hdLink.LinkColor = System.Drawing.Color.FromArgb(80, 150, 245);
            this.hdLink.Name = "hdLink";
            this.hdLink.TabStop = true;
            this.hdLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.hdLink_LinkClicked);
            // 
            // VideoLiveFormOld
            // 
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
            this.Load += new System.EventHandler(this.VideoLiveForm_Load);
            this.Shown += new System.EventHandler(this.VideoLiveForm_Shown);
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
        private VolumeBar inputBar;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox cbOutput;
        private VolumeBar outputBar;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox cbPreview;
        private System.Windows.Forms.ComboBox cbVideo;
        private System.Windows.Forms.Label label7;
        private AForge.Controls.VideoSourcePlayer videoSourcePlayer;
        private System.Windows.Forms.PictureBox pbVideo;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.PictureBox pbVideo1;
        private System.Windows.Forms.LinkLabel externalLink;
        private System.Windows.Forms.LinkLabel hdLink;
    }
}
