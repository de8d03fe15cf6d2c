/*
 * Shows a borderless audio player window with the player control placed between a drag button on
 * the left and a close button on the right. The constructor builds the buttons, sets their images,
 * hides the full-screen controls and sends the player behind the buttons. On resize, the player
 * fills the gap between the buttons, and the window height follows the player. The move button
 * drags the window by keeping the cursor's offset from the form's corner, and close only hides the
 * form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RainClassroom.Video
{
	public class WMPAudioForm : WMPForm
	{
		#region 组件
		private Button btn_Move;
		private Button btn_Close;
		#endregion

		#region 构造函数
		/// <summary>
		/// 创建窗口
		/// </summary>
		public WMPAudioForm() : base()
		{
			InitializeComponent();
			#region 设置图片
			// Idle images; the MouseEnter and MouseLeave handlers swap in the hover versions.
			btn_Close.BackgroundImage = RainData.Properties.Resources.close_dialog2;
			btn_Move.BackgroundImage = RainData.Properties.Resources.move;
			#endregion

			// 隐藏控制条
			HideFullScreen();

			// 放到最后
			if (RainPlayer != null)
				RainPlayer.SendToBack();
		}
		#endregion

		#region 尺寸
		/// <summary>
		/// Example with the default layout: move_right 45 and close_left 355 give a player 310 wide
		/// at x 45, and a client height of 45 + 8 = 53.
		/// </summary>
		protected internal override void DoResizeChildren()
		{
			int move_right = 53;
			if (btn_Move != null)
				move_right = btn_Move.Right;

			int close_left = 355;
			if (btn_Close != null)
				close_left = btn_Close.Left;

			// WMP控件
			double player_width = close_left - move_right;
			double player_height = 45d;
			if (RainPlayer != null)
			{
				RainPlayer.Top = 4;
				RainPlayer.Left = move_right;
				RainPlayer.Width = (int)player_width;
				RainPlayer.Height = (int)player_height;

				// 计算窗口的尺寸
				Size size = new Size(ClientSize.Width, (int)player_height + 8);
				if (ClientSize != size)
					ClientSize = size;
			}
		}
		#endregion

		#region 自动生成的代码
		private void InitializeComponent()
		{
			btn_Close = new Button();
			btn_Move = new Button();
			// RainPlayer is null when the player control could not be created.
			if (RainPlayer != null)
				((System.ComponentModel.ISupportInitialize)RainPlayer).BeginInit();
			SuspendLayout();
			// 
			// RainPlayer
			// 
			if (RainPlayer != null)
			{
				RainPlayer.Location = new Point(45, 4);
				RainPlayer.Size = new Size(310, 45);
			}
			// 
			// btn_Close
			// 
			btn_Close.Anchor = AnchorStyles.Right;
			btn_Close.BackgroundImageLayout = ImageLayout.Zoom;
			btn_Close.FlatAppearance.BorderSize = 0;
			btn_Close.FlatStyle = FlatStyle.Flat;
			btn_Close.Location = new Point(355, 4);
			btn_Close.Name = "btn_Close";
			btn_Close.Size = new Size(45, 45);
			btn_Close.TabIndex = 2;
			btn_Close.UseVisualStyleBackColor = true;
			btn_Close.Click += btn_Close_Click;
			btn_Close.MouseEnter += btn_Close_MouseEnter;
			btn_Close.MouseLeave += btn_Close_MouseLeave;
			// 
			// btn_Move
			// 
			btn_Move.Anchor = AnchorStyles.Left;
			btn_Move.BackgroundImageLayout = ImageLayout.Zoom;
			btn_Move.FlatAppearance.BorderSize = 0;
			btn_Move.FlatStyle = FlatStyle.Flat;
			btn_Move.Location = new Point(0, 4);
			btn_Move.Name = "btn_Move";
			btn_Move.Size = new Size(45, 45);
			btn_Move.TabIndex = 1;
			btn_Move.UseVisualStyleBackColor = true;
			btn_Move.MouseDown += btn_Move_MouseDown;
			btn_Move.MouseEnter += btn_Move_MouseEnter;
			btn_Move.MouseLeave += btn_Move_MouseLeave;
			btn_Move.MouseMove += btn_Move_MouseMove;
			btn_Move.MouseUp += btn_Move_MouseUp;
			// 
			// WMPAudioForm
			// 
			AutoScaleMode = AutoScaleMode.None;
			ClientSize = new Size(400, 53);
			ControlBox = false;
			Controls.Add(btn_Move);
			Controls.Add(btn_Close);
			FormBorderStyle = FormBorderStyle.None;
			Location = new Point(0, 0);
			MinimumSize = new Size(350, 53);
			Name = "WMPAudioForm";
			if (RainPlayer != null)
				((System.ComponentModel.ISupportInitialize)RainPlayer).EndInit();
			ResumeLayout(false);

		}
		#endregion

		#region 按钮动作
		private void btn_Close_Click(object sender, EventArgs e)
		{
			// Hide keeps the instance, so it can be shown again.
			Hide();
		}

		private void btn_Close_MouseEnter(object sender, EventArgs e)
		{
			btn_Close.BackgroundImage = RainData.Properties.Resources.close_dialog2_hover;
		}

		private void btn_Close_MouseLeave(object sender, EventArgs e)
		{
			btn_Close.BackgroundImage = RainData.Properties.Resources.close_dialog2;
		}

		private void btn_Move_MouseEnter(object sender, EventArgs e)
		{
			btn_Move.BackgroundImage = RainData.Properties.Resources.move_hover;
		}

		private void btn_Move_MouseLeave(object sender, EventArgs e)
		{
			btn_Move.BackgroundImage = RainData.Properties.Resources.move;
		}
		#endregion

		#region 拖拽
		/// <summary>
		/// Form corner minus cursor, in screen coordinates: a form at (100,50) and a cursor at
		/// (130,60) give (-30,-10).
		/// </summary>
		private Point _posToMouse = Point.Empty;
		private bool _dragging_Move = false;
		private void btn_Move_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				_posToMouse.X = this.Left - MousePosition.X;
				_posToMouse.Y = this.Top - MousePosition.Y;
				_dragging_Move = true;
			}
		}

		private void btn_Move_MouseUp(object sender, MouseEventArgs e)
		{
			_dragging_Move = false;
		}

		private void btn_Move_MouseMove(object sender, MouseEventArgs e)
		{
			if (_dragging_Move)
			{
				// If the left button is no longer held, the drag ends.
				if (e.Button == MouseButtons.Left)
				{
					Location = new Point(_posToMouse.X + MousePosition.X, _posToMouse.Y + MousePosition.Y);
				}
				else
					_dragging_Move = false;
			}
		}
		#endregion
	}
}
