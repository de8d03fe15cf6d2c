/*
 * Hosts a Windows Media Player ActiveX control in a small top-most form. The player is created in
 * code after the designer setup; if that throws, RainPlayer stays null, and every member checks
 * for null or catches, so the form still works without a player. SetVideoInfo loads new media only
 * when the video identity changes, and PlayPlayer and PausePlayer drive playback while swallowing
 * control errors. Closing the form only hides it, and hiding leaves full screen and pauses, so one
 * instance is reused. Key presses go first to OnFormKeyDown subscribers, and resizing keeps the
 * player filling the client area.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RainClassroom.Video
{
    public class WMPForm : Form
    {
        /// <summary>
        /// Handlers set handled to true to claim a key; because the flag is passed by ref, each
        /// subscriber in a multicast chain sees and may overwrite the value left by the previous
        /// one.
        /// </summary>
        internal delegate void FormKeyDownEventHandler(KeyEventArgs e, ref bool handled);
        internal event FormKeyDownEventHandler OnFormKeyDown;

        /// <summary>
        /// Null when creating the ActiveX control failed in the constructor.
        /// </summary>
        protected internal AxWMPLib.AxWindowsMediaPlayer RainPlayer;
        private Rain.Video.MOOCVideo _videoInfo;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btn_FullScreen;
        private System.Windows.Forms.ToolTip toolTip;

        /// <summary>
        /// False when there is no player, so callers need no separate null check.
        /// </summary>
        internal bool IsPlaying
        {
            get
            {
                return RainPlayer != null && RainPlayer.playState == WMPLib.WMPPlayState.wmppsPlaying;
            }
        }

        public WMPForm()
        {
            this.InitializeComponent();

            // Lets the form see key events before the focused child, so OnKeyDown can route them
            // through OnFormKeyDown.
            this.KeyPreview = true;
            //设置最大化按钮背景样式。
            this.btn_FullScreen.BackgroundImage = RainData.Properties.Resources.fullscreen_WMP;
            try
            {
                // If creating or initializing the control throws, the catch below sets RainPlayer
                // to null and construction continues.
                this.RainPlayer = new AxWMPLib.AxWindowsMediaPlayer();

                ((System.ComponentModel.ISupportInitialize)(this.RainPlayer)).BeginInit();
                this.SuspendLayout();
                this.RainPlayer.Enabled = true;
                this.RainPlayer.Location = new System.Drawing.Point(1, 1);
                this.RainPlayer.Name = "rainPlayer";
                // With Location (1,1) this leaves a 1 px margin on every side; the 280×280
                // designer client gives a 278×278 player.
                this.RainPlayer.Size = new System.Drawing.Size(this.ClientSize.Width - 2, this.ClientSize.Height - 2);
                this.RainPlayer.TabIndex = 0;

                this.Controls.Add(this.RainPlayer);

                ((System.ComponentModel.ISupportInitialize)(this.RainPlayer)).EndInit();
                this.ResumeLayout(false);
                this.PerformLayout();

                // Keeps btn_FullScreen, added earlier by InitializeComponent, drawn above the
                // player.
                this.RainPlayer.SendToBack();

                this.RainPlayer.enableContextMenu = false;
                this.RainPlayer.stretchToFit = true;
            }
            catch
            {
                this.RainPlayer = null;
            }
        }

        private void InitBtnTips()
        {
            string strFullscreen = null;
            try
            {
                strFullscreen = RainData.Properties.Resources.ResourceManager.GetObject("String_GENERAL_TOOLTIPS_FULLSCREEN", Rain.ResourcesManager.DefaultCultureInfo) as string;
            }
            catch
            {
                strFullscreen = RainData.Properties.Resources.String_GENERAL_TOOLTIPS_FULLSCREEN;
            }

            if (!string.IsNullOrEmpty(strFullscreen))
            {
                this.toolTip.SetToolTip(this.btn_FullScreen, strFullscreen);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // When a handler claims the key, SuppressKeyPress stops the matching KeyPress, and
            // skipping base.OnKeyDown means the form's KeyDown event is not raised.
            bool handled = false;
            if(OnFormKeyDown != null)
            {
                OnFormKeyDown(e, ref handled);
            }

            if (handled)
            {
                e.SuppressKeyPress = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        private void WMPForm_Load(object sender, EventArgs e)
        {
            ResizeClient();
        }

        /// <summary>
        /// Set only while ResizeClient runs, so a SizeChanged raised during DoResizeChildren does
        /// not start a second resize.
        /// </summary>
        private bool _resizingClient = false;
        private void WMPForm_SizeChanged(object sender, EventArgs e)
        {
            if (this._resizingClient)
            {
                return;
            }

            ResizeClient();
        }

        /// <summary>
        /// Returns true and replaces the stored info when none is stored yet, when info is null, or
        /// when the IDs differ; the same ID returns false and playback is left alone. The old media
        /// is stopped and cleared in its own try, so a failure there does not prevent loading the
        /// new URL; a null info or empty URL just stops the player.
        /// </summary>
        internal bool SetVideoInfo(Rain.Video.MOOCVideo info)
        {
            bool ret = false;
            if (this._videoInfo == null || info == null || this._videoInfo.ID != info.ID)
            {
                this._videoInfo = info;

                ret = true;
                if (this.RainPlayer != null)
                {
                    try
                    {
                        this.RainPlayer.Ctlcontrols.stop();
                        this.RainPlayer.URL = "";
                        if (this.RainPlayer.currentPlaylist != null)
                        {
                            this.RainPlayer.currentPlaylist.clear();
                        }
                    }
                    catch
                    {}

                    try
                    {
                        if (this._videoInfo != null && !string.IsNullOrEmpty(this._videoInfo.URL))
                        {
                            this.RainPlayer.URL = this._videoInfo.URL;
                        }
                        else
                        {
                            this.RainPlayer.Ctlcontrols.stop();
                        }
                    }
                    catch
                    {}
                }
            }

            return ret;
        }

        private void ResizeClient()
        {
            // The finally clears the flag even if DoResizeChildren throws, so later SizeChanged
            // events are not ignored forever.
            this._resizingClient = true;
            try
            {
                this.DoResizeChildren();
            }
            finally
            {
                this._resizingClient = false;
            }
        }

        /// <summary>
        /// Overridable sizing step: the player gets the client size minus 2 px, minus a further 20
        /// in width when VScroll is true. Left is not set here and keeps the 1 set in the
        /// constructor.
        /// </summary>
        protected internal virtual void DoResizeChildren()
        {
            double w = (double)this.ClientSize.Width - 2;
            if (this.VScroll)
                w -= 20;

            double h = (double)this.ClientSize.Height - 2;

            if (this.RainPlayer != null)
            {
                this.RainPlayer.Top = 1;
                this.RainPlayer.Width = (int)w;
                this.RainPlayer.Height = (int)h;
            }
        }

        internal void PausePlayer()
        {
            try
            {
                // Pauses only from the playing state, so other states are left unchanged.
                if (this.IsPlaying)
                {
                    this.RainPlayer.Ctlcontrols.pause();
                }
            }
            catch
            {}
        }

        internal void PlayPlayer()
        {
            try
            {
                // Starts play from any state other than playing, including paused and stopped.
                if (this.RainPlayer != null && this.RainPlayer.playState != WMPLib.WMPPlayState.wmppsPlaying)
                {
                    this.RainPlayer.Ctlcontrols.play();
                }
            }
            catch
            {}
        }

        private void WMPForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling keeps the form and its player alive; the resulting hide runs
            // WMPForm_VisibleChanged, which pauses.
            e.Cancel = true;
            this.Hide();
        }

        private void WMPForm_VisibleChanged(object sender, EventArgs e)
        {
            // Full screen is left before pausing so a hidden form does not leave the player
            // covering the screen.
            if (!this.Visible)
            {
                SetFullScreen(false);
                PausePlayer();
            }
        }

        protected internal void HideFullScreen()
        {
            this.btn_FullScreen.Visible = false;
        }

        /// <summary>
        /// Writes fullScreen only when it differs from the requested state; any exception from the
        /// control is swallowed.
        /// </summary>
        internal void SetFullScreen(bool fs)
        {
            try
            {
                if (this.RainPlayer != null)
                {
                    if (fs)
                    {
                        if (!this.RainPlayer.fullScreen)
                        {
                            this.RainPlayer.fullScreen = true;
                        }
                    }
                    else
                    {
                        if (this.RainPlayer.fullScreen)
                        {
                            this.RainPlayer.fullScreen = false;
                        }
                    }
                }
            }
            catch
            { }
        }

        private void btn_FullScreen_Click(object sender, EventArgs e)
        {
            SetFullScreen(true);
        }

        private void btn_FullScreen_MouseEnter(object sender, EventArgs e)
        {
            // Hover image; MouseLeave restores the normal one.
            this.btn_FullScreen.BackgroundImage = RainData.Properties.Resources.fullscreen_WMP_hover;
        }

        private void btn_FullScreen_MouseLeave(object sender, EventArgs e)
        {
            this.btn_FullScreen.BackgroundImage = RainData.Properties.Resources.fullscreen_WMP;
        }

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
            this.components = new System.ComponentModel.Container();
            this.btn_FullScreen = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // btn_FullScreen
            // 
            this.btn_FullScreen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_FullScreen.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btn_FullScreen.FlatAppearance.BorderSize = 0;
            this.btn_FullScreen.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_FullScreen.Location = new System.Drawing.Point(252, 253);
            this.btn_FullScreen.Name = "btn_FullScreen";
            this.btn_FullScreen.Size = new System.Drawing.Size(20, 20);
            this.btn_FullScreen.TabIndex = 0;
            this.btn_FullScreen.UseVisualStyleBackColor = true;
            this.btn_FullScreen.Click += new System.EventHandler(this.btn_FullScreen_Click);
            this.btn_FullScreen.MouseEnter += new System.EventHandler(this.btn_FullScreen_MouseEnter);
            this.btn_FullScreen.MouseLeave += new System.EventHandler(this.btn_FullScreen_MouseLeave);
            // 
            // toolTip
            // 
            this.toolTip.ShowAlways = true;
            // 
            // WMPForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(280, 280);
            this.Controls.Add(this.btn_FullScreen);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WMPForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WMPForm_FormClosing);
            this.Load += new System.EventHandler(this.WMPForm_Load);
            this.SizeChanged += new System.EventHandler(this.WMPForm_SizeChanged);
            this.VisibleChanged += new System.EventHandler(this.WMPForm_VisibleChanged);
            this.ResumeLayout(false);
        }
    }
}
