/*
 * Moves the pot settings between the shared board configuration and this dialog's controls. On
 * Load, it reads the button type, frame angle, eraser threshold and pen size from
 * Globals.ThisAddIn.LocalConfig.BoardConfig into the radio buttons, track bar and combo box,
 * repairing out-of-range values. Apply writes back only the values that differ. Apply and closing
 * then push the settings and broadcast the local config, but only when IsModifying is true.
 * Default resets the config and always pushes and broadcasts it.
 */
using System;
using System.Windows.Forms;

namespace RainClassroom.Pot
{
    public partial class PotSettingsForm : RainForms.ShadowForm
    {
        public PotSettingsForm()
        {
            // The controls must be created before any property of the form or its controls is
            // touched.
            InitializeComponent();
            this.SkinMobile = true;
        }

        /// <summary>
        /// The enter and leave handlers swap between hover and normal images so the close button
        /// highlights under the pointer.
        /// </summary>
        private void CloseBtn_MouseEnter(object sender, EventArgs e)
        {
            this.CloseBtn.BackgroundImage = RainData.Properties.Resources.close_dialog_hover;
        }

        private void CloseBtn_MouseLeave(object sender, EventArgs e)
        {
            this.CloseBtn.BackgroundImage = RainData.Properties.Resources.close_dialog;
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
        }

        private void PotSettingsForm_Load(object sender, EventArgs e)
        {
            int tmp;
            // Each setting is read in its own try with an empty catch, so one failure leaves that
            // control unset without stopping the rest.
            try
            {
                tmp = Globals.ThisAddIn.LocalConfig.BoardConfig.PotBtnType_Display;
                switch (tmp)
                {
                    case 0:
                        this.radioButton_BtnType_Rect.Checked = true;
                        break;
                    case 1:
                        this.radioButton_BtnType_Pie.Checked = true;
                        break;
                    // An unknown code unchecks both buttons, so no type shows as selected and
                    // Apply leaves the stored value alone.
                    default:
                        this.radioButton_BtnType_Rect.Checked = false;
                        this.radioButton_BtnType_Pie.Checked = false;
                        break;
                }
            }
            catch
            {

            }

            try
            {
                tmp = Globals.ThisAddIn.LocalConfig.BoardConfig.PotFrameAngle_Display;
                // Codes map as 0 Left-Bottom, 1 Right-Top, 2 Right-Bottom, 3 Left-Top, and
                // ApplyBtn_Click uses the same table in reverse.
                switch (tmp)
                {
                    case 0:
                        this.radioButton_LeftBottom.Checked = true;
                        break;
                    case 1:
                        this.radioButton_RightTop.Checked = true;
                        break;
                    case 2:
                        this.radioButton_RightBottom.Checked = true;
                        break;
                    case 3:
                        this.radioButton_LeftTop.Checked = true;
                        break;
                    default:
                        this.radioButton_LeftBottom.Checked = false;
                        this.radioButton_RightTop.Checked = false;
                        this.radioButton_RightBottom.Checked = false;
                        this.radioButton_LeftTop.Checked = false;
                        break;
                }
            }
            catch
            {

            }

            try
            {
                // The bounds match the track bar's 1..99 range, because assigning a Value outside
                // that range throws; anything else falls back to 12 and is written back.
                if (Globals.ThisAddIn.LocalConfig.BoardConfig.PotEraserThreshold_Display > 0 &&
                    Globals.ThisAddIn.LocalConfig.BoardConfig.PotEraserThreshold_Display < 100)
                {
                    this.trackBar_EraserThreshold.Value = Globals.ThisAddIn.LocalConfig.BoardConfig.PotEraserThreshold_Display;
                }
                else
                {
                    this.trackBar_EraserThreshold.Value = 12;
                    Globals.ThisAddIn.LocalConfig.BoardConfig.PotEraserThreshold_Display = 12;
                }
            }
            catch
            {

            }

            try
            {
                // Valid indexes 0..6 cover the seven combo items; an invalid one becomes 4 ("Fat")
                // and is stored so the config matches the display.
                if (Globals.ThisAddIn.LocalConfig.BoardConfig.PotPenSize_Display >= 0 &&
                    Globals.ThisAddIn.LocalConfig.BoardConfig.PotPenSize_Display <= 6)
                {
                    this.comboBox_PenSize.SelectedIndex = Globals.ThisAddIn.LocalConfig.BoardConfig.PotPenSize_Display;
                }
                else
                {
                    this.comboBox_PenSize.SelectedIndex = 4;
                    Globals.ThisAddIn.LocalConfig.BoardConfig.PotPenSize_Display = 4;
                }
                this.comboBox_PenSize.Text = this.comboBox_PenSize.SelectedItem as string;
            }
            catch
            {

            }

            // Assigning Value equal to the current 12 raises no ValueChanged, so the number label
            // is synced here explicitly.
            this.label_EraserThresholdNum.Text = this.trackBar_EraserThreshold.Value.ToString();
        }

        private void ApplyBtn_Click(object sender, EventArgs e)
        {
            // -1 stays when neither radio is checked, and then the stored type is not overwritten.
            int btnType = -1;
            if (this.radioButton_BtnType_Rect.Checked)
            {
                btnType = 0;
            }
            else if (this.radioButton_BtnType_Pie.Checked)
            {
                btnType = 1;
            }
            if (btnType >= 0 && 
                Globals.ThisAddIn.LocalConfig.BoardConfig.PotBtnType_Display != btnType)
            {
                Globals.ThisAddIn.LocalConfig.BoardConfig.PotBtnType_Display = btnType;
            }

            int frameAngle = -1;
            if (this.radioButton_LeftBottom.Checked)
            {
                frameAngle = 0;
            }
            else if (this.radioButton_RightTop.Checked)
            {
                frameAngle = 1;
            }
            else if (this.radioButton_RightBottom.Checked)
            {
                frameAngle = 2;
            }
            else if (this.radioButton_LeftTop.Checked)
            {
                frameAngle = 3;
            }
            if (frameAngle >= 0 &&
                Globals.ThisAddIn.LocalConfig.BoardConfig.PotFrameAngle_Display != frameAngle)
            {
                Globals.ThisAddIn.LocalConfig.BoardConfig.PotFrameAngle_Display = frameAngle;
            }

            int eraserThreshold = this.trackBar_EraserThreshold.Value;
            if (Globals.ThisAddIn.LocalConfig.BoardConfig.PotEraserThreshold_Display != eraserThreshold)
            {
                Globals.ThisAddIn.LocalConfig.BoardConfig.PotEraserThreshold_Display = eraserThreshold;
            }

            // With no item selected, SelectedIndex is -1 and that is stored; the next Load sees it
            // outside 0..6 and shows index 4.
            int penSize = this.comboBox_PenSize.SelectedIndex;
            if (Globals.ThisAddIn.LocalConfig.BoardConfig.PotPenSize_Display != penSize)
            {
                Globals.ThisAddIn.LocalConfig.BoardConfig.PotPenSize_Display = penSize;
            }

            // Pushing and broadcasting only happen while IsModifying is true, and the same check
            // runs again when the form closes.
            if (Globals.ThisAddIn.LocalConfig.BoardConfig.IsModifying)
            {
                Globals.ThisAddIn.PotServerApplySettings();
                Globals.ThisAddIn.AddinsServer.BroadcastLocalConfig();
            }
        }

        private void DefaultBtn_Click(object sender, EventArgs e)
        {
            // Unlike Apply, this pushes and broadcasts unconditionally after Reset.
            Globals.ThisAddIn.LocalConfig.BoardConfig.Reset();
            Globals.ThisAddIn.PotServerApplySettings();
            Globals.ThisAddIn.AddinsServer.BroadcastLocalConfig();
        }

        private void PotSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Globals.ThisAddIn.LocalConfig.BoardConfig.IsModifying)
            {
                Globals.ThisAddIn.PotServerApplySettings();
                Globals.ThisAddIn.AddinsServer.BroadcastLocalConfig();
            }
        }

        private static void SaveSettings()
        {
        }

        /// <summary>
        /// Keeps the numeric label in step while the user drags the slider.
        /// </summary>
        private void trackBar_EraserThreshold_ValueChanged(object sender, EventArgs e)
        {
            this.label_EraserThresholdNum.Text = this.trackBar_EraserThreshold.Value.ToString();
        }
    }
}
