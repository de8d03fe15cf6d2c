namespace RainClassroom.Pot
{
    partial class PotSettingsForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PotSettingsForm));
            this.MainPanel = new System.Windows.Forms.Panel();
            this.panel_PenSize = new System.Windows.Forms.Panel();
            this.comboBox_PenSize = new System.Windows.Forms.ComboBox();
            this.label_PenSize = new System.Windows.Forms.Label();
            this.ApplyBtn = new System.Windows.Forms.Button();
            this.DefaultBtn = new System.Windows.Forms.Button();
            this.label_EraserThresholdNum = new System.Windows.Forms.Label();
            this.trackBar_EraserThreshold = new System.Windows.Forms.TrackBar();
            this.label_EraserThreshold = new System.Windows.Forms.Label();
            this.panel_FrameAngle = new System.Windows.Forms.Panel();
            this.radioButton_LeftTop = new System.Windows.Forms.RadioButton();
            this.radioButton_RightBottom = new System.Windows.Forms.RadioButton();
            this.radioButton_RightTop = new System.Windows.Forms.RadioButton();
            this.radioButton_LeftBottom = new System.Windows.Forms.RadioButton();
            this.label_FrameAngle = new System.Windows.Forms.Label();
            this.panel_BtnType = new System.Windows.Forms.Panel();
            this.radioButton_BtnType_Pie = new System.Windows.Forms.RadioButton();
            this.radioButton_BtnType_Rect = new System.Windows.Forms.RadioButton();
            this.label_BtnType = new System.Windows.Forms.Label();
            this.CloseBtn = new System.Windows.Forms.Button();
            this.MainPanel.SuspendLayout();
            this.panel_PenSize.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_EraserThreshold)).BeginInit();
            this.panel_FrameAngle.SuspendLayout();
            this.panel_BtnType.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainPanel
            // 
            this.MainPanel.BackColor = System.Drawing.SystemColors.Control;
            this.MainPanel.Controls.Add(this.panel_PenSize);
            this.MainPanel.Controls.Add(this.ApplyBtn);
            this.MainPanel.Controls.Add(this.DefaultBtn);
            this.MainPanel.Controls.Add(this.label_EraserThresholdNum);
            this.MainPanel.Controls.Add(this.trackBar_EraserThreshold);
            this.MainPanel.Controls.Add(this.label_EraserThreshold);
            this.MainPanel.Controls.Add(this.panel_FrameAngle);
            this.MainPanel.Controls.Add(this.panel_BtnType);
            this.MainPanel.Location = new System.Drawing.Point(10, 60);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(604, 362);
            this.MainPanel.TabIndex = 0;
            // 
            // panel_PenSize
            // 
            this.panel_PenSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_PenSize.Controls.Add(this.comboBox_PenSize);
            this.panel_PenSize.Controls.Add(this.label_PenSize);
            this.panel_PenSize.Location = new System.Drawing.Point(9, 150);
            this.panel_PenSize.Name = "panel_PenSize";
            this.panel_PenSize.Size = new System.Drawing.Size(586, 40);
            this.panel_PenSize.TabIndex = 7;
            // 
            // comboBox_PenSize
            // 
            this.comboBox_PenSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_PenSize.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBox_PenSize.FormattingEnabled = true;
            this.comboBox_PenSize.Items.AddRange(new object[] {
            "Thinnest",
            "Thinner",
            "Thin",
            "Normal",
            "Fat",
            "Fatter",
            "Fattest"});
            this.comboBox_PenSize.Location = new System.Drawing.Point(125, 10);
            this.comboBox_PenSize.Name = "comboBox_PenSize";
            this.comboBox_PenSize.Size = new System.Drawing.Size(121, 24);
            this.comboBox_PenSize.TabIndex = 1;
            // 
            // label_PenSize
            // 
            this.label_PenSize.AutoSize = true;
            this.label_PenSize.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_PenSize.Location = new System.Drawing.Point(10, 11);
            this.label_PenSize.Name = "label_PenSize";
            this.label_PenSize.Size = new System.Drawing.Size(79, 18);
            this.label_PenSize.TabIndex = 0;
            this.label_PenSize.Text = "Pen Size: ";
            // 
            // ApplyBtn
            // 
            this.ApplyBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.ApplyBtn.BackColor = System.Drawing.Color.FromArgb(99, 158, 244);
            this.ApplyBtn.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(99, 158, 244);
            this.ApplyBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ApplyBtn.Font = new System.Drawing.Font("Arial", 16F);
            this.ApplyBtn.ForeColor = System.Drawing.Color.White;
            this.ApplyBtn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.ApplyBtn.Location = new System.Drawing.Point(152, 302);
            this.ApplyBtn.Name = "ApplyBtn";
            this.ApplyBtn.Size = new System.Drawing.Size(140, 40);
            this.ApplyBtn.TabIndex = 5;
            this.ApplyBtn.Text = "Apply";
            this.ApplyBtn.UseVisualStyleBackColor = false;
            this.ApplyBtn.Click += new System.EventHandler(this.ApplyBtn_Click);
            // 
            // DefaultBtn
            // 
            this.DefaultBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.DefaultBtn.BackColor = System.Drawing.Color.White;
            this.DefaultBtn.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(99, 158, 244);
            this.DefaultBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DefaultBtn.Font = new System.Drawing.Font("Arial", 16F);
            this.DefaultBtn.ForeColor = System.Drawing.Color.FromArgb(99, 158, 244);
            this.DefaultBtn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.DefaultBtn.Location = new System.Drawing.Point(312, 302);
            this.DefaultBtn.Name = "DefaultBtn";
            this.DefaultBtn.Size = new System.Drawing.Size(140, 40);
            this.DefaultBtn.TabIndex = 6;
            this.DefaultBtn.Text = "Default";
            this.DefaultBtn.UseVisualStyleBackColor = false;
            this.DefaultBtn.Click += new System.EventHandler(this.DefaultBtn_Click);
            // 
            // label_EraserThresholdNum
            // 
            this.label_EraserThresholdNum.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label_EraserThresholdNum.AutoSize = true;
            this.label_EraserThresholdNum.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_EraserThresholdNum.Location = new System.Drawing.Point(567, 112);
            this.label_EraserThresholdNum.Name = "label_EraserThresholdNum";
            this.label_EraserThresholdNum.Size = new System.Drawing.Size(26, 18);
            this.label_EraserThresholdNum.TabIndex = 4;
            this.label_EraserThresholdNum.Text = "12";
            // 
            // trackBar_EraserThreshold
            // 
            this.trackBar_EraserThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBar_EraserThreshold.Location = new System.Drawing.Point(169, 99);
            this.trackBar_EraserThreshold.Maximum = 99;
            this.trackBar_EraserThreshold.Minimum = 1;
            this.trackBar_EraserThreshold.Name = "trackBar_EraserThreshold";
            this.trackBar_EraserThreshold.Size = new System.Drawing.Size(382, 45);
            this.trackBar_EraserThreshold.TabIndex = 3;
            this.trackBar_EraserThreshold.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBar_EraserThreshold.Value = 12;
            this.trackBar_EraserThreshold.ValueChanged += new System.EventHandler(this.trackBar_EraserThreshold_ValueChanged);
            // 
            // label_EraserThreshold
            // 
            this.label_EraserThreshold.AutoSize = true;
            this.label_EraserThreshold.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_EraserThreshold.Location = new System.Drawing.Point(19, 112);
            this.label_EraserThreshold.Name = "label_EraserThreshold";
            this.label_EraserThreshold.Size = new System.Drawing.Size(135, 18);
            this.label_EraserThreshold.TabIndex = 2;
            this.label_EraserThreshold.Text = "Eraser Threshold: ";
            // 
            // panel_FrameAngle
            // 
            this.panel_FrameAngle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_FrameAngle.Controls.Add(this.radioButton_LeftTop);
            this.panel_FrameAngle.Controls.Add(this.radioButton_RightBottom);
            this.panel_FrameAngle.Controls.Add(this.radioButton_RightTop);
            this.panel_FrameAngle.Controls.Add(this.radioButton_LeftBottom);
            this.panel_FrameAngle.Controls.Add(this.label_FrameAngle);
            this.panel_FrameAngle.Location = new System.Drawing.Point(9, 51);
            this.panel_FrameAngle.Name = "panel_FrameAngle";
            this.panel_FrameAngle.Size = new System.Drawing.Size(586, 40);
            this.panel_FrameAngle.TabIndex = 1;
            // 
            // radioButton_LeftTop
            // 
            this.radioButton_LeftTop.AutoSize = true;
            this.radioButton_LeftTop.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton_LeftTop.Location = new System.Drawing.Point(500, 11);
            this.radioButton_LeftTop.Name = "radioButton_LeftTop";
            this.radioButton_LeftTop.Size = new System.Drawing.Size(78, 20);
            this.radioButton_LeftTop.TabIndex = 4;
            this.radioButton_LeftTop.TabStop = true;
            this.radioButton_LeftTop.Text = "Left-Top";
            this.radioButton_LeftTop.UseVisualStyleBackColor = true;
            // 
            // radioButton_RightBottom
            // 
            this.radioButton_RightBottom.AutoSize = true;
            this.radioButton_RightBottom.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton_RightBottom.Location = new System.Drawing.Point(375, 11);
            this.radioButton_RightBottom.Name = "radioButton_RightBottom";
            this.radioButton_RightBottom.Size = new System.Drawing.Size(108, 20);
            this.radioButton_RightBottom.TabIndex = 3;
            this.radioButton_RightBottom.TabStop = true;
            this.radioButton_RightBottom.Text = "Right-Bottom";
            this.radioButton_RightBottom.UseVisualStyleBackColor = true;
            // 
            // radioButton_RightTop
            // 
            this.radioButton_RightTop.AutoSize = true;
            this.radioButton_RightTop.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton_RightTop.Location = new System.Drawing.Point(250, 11);
            this.radioButton_RightTop.Name = "radioButton_RightTop";
            this.radioButton_RightTop.Size = new System.Drawing.Size(87, 20);
            this.radioButton_RightTop.TabIndex = 2;
            this.radioButton_RightTop.TabStop = true;
            this.radioButton_RightTop.Text = "Right-Top";
            this.radioButton_RightTop.UseVisualStyleBackColor = true;
            // 
            // radioButton_LeftBottom
            // 
            this.radioButton_LeftBottom.AutoSize = true;
            this.radioButton_LeftBottom.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton_LeftBottom.Location = new System.Drawing.Point(125, 11);
            this.radioButton_LeftBottom.Name = "radioButton_LeftBottom";
            this.radioButton_LeftBottom.Size = new System.Drawing.Size(99, 20);
            this.radioButton_LeftBottom.TabIndex = 1;
            this.radioButton_LeftBottom.TabStop = true;
            this.radioButton_LeftBottom.Text = "Left-Bottom";
            this.radioButton_LeftBottom.UseVisualStyleBackColor = true;
            // 
            // label_FrameAngle
            // 
            this.label_FrameAngle.AutoSize = true;
            this.label_FrameAngle.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_FrameAngle.Location = new System.Drawing.Point(10, 11);
            this.label_FrameAngle.Name = "label_FrameAngle";
            this.label_FrameAngle.Size = new System.Drawing.Size(105, 18);
            this.label_FrameAngle.TabIndex = 0;
            this.label_FrameAngle.Text = "Frame Angle: ";
            // 
            // panel_BtnType
            // 
            this.panel_BtnType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel_BtnType.Controls.Add(this.radioButton_BtnType_Pie);
            this.panel_BtnType.Controls.Add(this.radioButton_BtnType_Rect);
            this.panel_BtnType.Controls.Add(this.label_BtnType);
            this.panel_BtnType.Location = new System.Drawing.Point(9, 10);
            this.panel_BtnType.Name = "panel_BtnType";
            this.panel_BtnType.Size = new System.Drawing.Size(586, 40);
            this.panel_BtnType.TabIndex = 0;
            // 
            // radioButton_BtnType_Pie
            // 
            this.radioButton_BtnType_Pie.AutoSize = true;
            this.radioButton_BtnType_Pie.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton_BtnType_Pie.Location = new System.Drawing.Point(200, 11);
            this.radioButton_BtnType_Pie.Name = "radioButton_BtnType_Pie";
            this.radioButton_BtnType_Pie.Size = new System.Drawing.Size(46, 20);
            this.radioButton_BtnType_Pie.TabIndex = 2;
            this.radioButton_BtnType_Pie.TabStop = true;
            this.radioButton_BtnType_Pie.Text = "Pie";
            this.radioButton_BtnType_Pie.UseVisualStyleBackColor = true;
            // 
            // radioButton_BtnType_Rect
            // 
            this.radioButton_BtnType_Rect.AutoSize = true;
            this.radioButton_BtnType_Rect.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButton_BtnType_Rect.Location = new System.Drawing.Point(125, 11);
            this.radioButton_BtnType_Rect.Name = "radioButton_BtnType_Rect";
            this.radioButton_BtnType_Rect.Size = new System.Drawing.Size(55, 20);
            this.radioButton_BtnType_Rect.TabIndex = 1;
            this.radioButton_BtnType_Rect.TabStop = true;
            this.radioButton_BtnType_Rect.Text = "Rect";
            this.radioButton_BtnType_Rect.UseVisualStyleBackColor = true;
            // 
            // label_BtnType
            // 
            this.label_BtnType.AutoSize = true;
            this.label_BtnType.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_BtnType.Location = new System.Drawing.Point(10, 11);
            this.label_BtnType.Name = "label_BtnType";
            this.label_BtnType.Size = new System.Drawing.Size(97, 18);
            this.label_BtnType.TabIndex = 0;
            this.label_BtnType.Text = "Button Type: ";
            // 
            // CloseBtn
            // 
            this.CloseBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CloseBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("CloseBtn.BackgroundImage")));
            this.CloseBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.CloseBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseBtn.FlatAppearance.BorderSize = 0;
            this.CloseBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CloseBtn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.CloseBtn.Location = new System.Drawing.Point(583, 5);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new System.Drawing.Size(40, 22);
            this.CloseBtn.TabIndex = 4;
            this.CloseBtn.UseVisualStyleBackColor = false;
            this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
            this.CloseBtn.MouseEnter += new System.EventHandler(this.CloseBtn_MouseEnter);
            this.CloseBtn.MouseLeave += new System.EventHandler(this.CloseBtn_MouseLeave);
            // 
            // PotSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(624, 432);
            this.ControlBox = false;
            this.Controls.Add(this.CloseBtn);
            this.Controls.Add(this.MainPanel);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PotSettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "PotSettingsForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PotSettingsForm_FormClosing);
            this.Load += new System.EventHandler(this.PotSettingsForm_Load);
            this.MainPanel.ResumeLayout(false);
            this.MainPanel.PerformLayout();
            this.panel_PenSize.ResumeLayout(false);
            this.panel_PenSize.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar_EraserThreshold)).EndInit();
            this.panel_FrameAngle.ResumeLayout(false);
            this.panel_FrameAngle.PerformLayout();
            this.panel_BtnType.ResumeLayout(false);
            this.panel_BtnType.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel MainPanel;
        private System.Windows.Forms.Button CloseBtn;
        private System.Windows.Forms.Panel panel_BtnType;
        private System.Windows.Forms.RadioButton radioButton_BtnType_Pie;
        private System.Windows.Forms.RadioButton radioButton_BtnType_Rect;
        private System.Windows.Forms.Label label_BtnType;
        private System.Windows.Forms.Panel panel_FrameAngle;
        private System.Windows.Forms.RadioButton radioButton_LeftTop;
        private System.Windows.Forms.RadioButton radioButton_RightBottom;
        private System.Windows.Forms.RadioButton radioButton_RightTop;
        private System.Windows.Forms.RadioButton radioButton_LeftBottom;
        private System.Windows.Forms.Label label_FrameAngle;
        private System.Windows.Forms.Label label_EraserThresholdNum;
        private System.Windows.Forms.TrackBar trackBar_EraserThreshold;
        private System.Windows.Forms.Label label_EraserThreshold;
        private System.Windows.Forms.Button ApplyBtn;
        private System.Windows.Forms.Button DefaultBtn;
        private System.Windows.Forms.Panel panel_PenSize;
        private System.Windows.Forms.ComboBox comboBox_PenSize;
        private System.Windows.Forms.Label label_PenSize;
    }
}
