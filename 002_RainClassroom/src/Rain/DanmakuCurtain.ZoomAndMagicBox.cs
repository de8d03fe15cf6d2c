using System;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Threading;

using Microsoft;

using Rain.Live;
using Rain.Live.Kwai;
using Rain.Live.Tencent;

namespace Rain
{
    /// <summary>
    /// DanmakuCurtain.xaml 的交互逻辑
    /// </summary>
    public partial class DanmakuCurtain : UserControl, IWin
    {
        #region 点名

        /// <summary>
        /// Returns the roll-call view to its unzoomed layout. The outer element and its Viewbox
        /// take the full CVM.WidthScale by CVM.HeightScale size, the translation goes back to the
        /// origin, and the grid spans are cut back to one cell.
        /// </summary>
        private void SetRollCallUnzoom()
        {
            rollcall.Height = CVM.HeightScale;
            rollcall.Width = CVM.WidthScale;
            rollcallVb.Height = CVM.HeightScale;
            rollcallVb.Width = CVM.WidthScale;


            // Clearing Zoomed disables the roll-call drag handlers below, which only act while
            // RCTVM.Zoomed is true. Zeroing the offsets means a later zoom does not start from an
            // old drag position.
            RCTVM.Zoomed = false;
            RCTVM.TranslateX = 0;
            RCTVM.TranslateY = 0;

            // Each span is set back to 1, so theVb and the four panels occupy only their own cell
            // again.
            Grid.SetColumnSpan(theVb, 1);

            Grid.SetRowSpan(ReadyPanel, 1);
            Grid.SetRowSpan(NotReadyPanel, 1);
            Grid.SetRowSpan(RollingGrid, 1);
            Grid.SetRowSpan(RCTipGrid, 1);

            // cardVb takes whatever height cardB has at this moment, not a fixed value.
            cardVb.Height = cardB.Height;


            // Fixed top margins, in device-independent pixels, place the ready and back buttons
            // for the unzoomed layout.
            ReadyBtn.Margin = new Thickness(0, 105, 0, 0);

            BackBtn.Margin = new Thickness(0, 120, 0, 0);

        }
        #endregion

        #region 投票查看、图表缩放

        /// <summary>
        /// Zooms the column chart to half size and offsets it. It uses the chart's declared Width
        /// and Height and the CVM size as the container. ScaleColumnChart_Click, by contrast,
        /// measures ActualWidth and ActualHeight after layout.
        /// </summary>
        private void SetColumnChartZoom()
        {
            ColVM.ZoomScale = 0.5;
            double deviationX = 0;
            double deviationY = 0;


            // Ratios of the current CVM size to a 1366 by 768 base; at exactly that size both are
            // 1.
            double heightScale = CVM.HeightScale / 768d;
            double widthScale = CVM.WidthScale / 1366d;

            // The chart width is scaled by widthScale unless that would overflow the Viewbox, in
            // which case the Viewbox width is used. Example: widthScale 2, colChart.Width 800 and
            // colVB.Width 1000 give 1000 / 2 = 500; 800 is not below 500, so widthMax is 1000.
            double widthMax = colChart.Width < (colVB.Width / widthScale) ? colChart.Width * widthScale : colVB.Width;
            double heightMax = colChart.Height < (colVB.Height / heightScale) ? colChart.Height * heightScale : colVB.Height;

            // Distance from the container's horizontal centre to the left edge of the half-size
            // chart. Example at 1366 by 768 with an 800 by 600 chart in a larger Viewbox: |683 -
            // 400 * 0.5| = 483, so TranslateX becomes 483 / 0.5 = 966.
            double operationalAreaWidth = Math.Abs((CVM.WidthScale / 2) - (widthMax / 2) * ColVM.ZoomScale - deviationX);
            // Vertically the centre line sits at 47.5 percent of the height, and 100 more is
            // subtracted. With the same numbers, |364.8 - 150| - 100 = 114.8, giving TranslateY
            // 229.6. Math.Abs keeps the first term positive even when the chart is larger than the
            // space.
            double operationalAreaHeight = Math.Abs((CVM.HeightScale * 0.475) - (heightMax / 2) * ColVM.ZoomScale - deviationY) - 100;


            // Translations are stored divided by ZoomScale; the drag handlers convert them back to
            // pixels by multiplying by ZoomScale.
            ColVM.TranslateX = operationalAreaWidth / ColVM.ZoomScale;
            ColVM.TranslateY = operationalAreaHeight / ColVM.ZoomScale;

            // Setting Zoomed enables the column drag handlers. The button panel, hand cursor and
            // dot tip are shown, and the tip's visibility follows CVM.NoticeBarVisible.
            ColVM.Zoomed = true;
            colChart.BtnPanelVisible = true;
            colChart.Cursor = Cursors.Hand;
            colChart.DotTip = RainData.Properties.Resources.colbartip;
            colChart.TipVisible = CVM.NoticeBarVisible;
        }

        /// <summary>
        /// Click version of the zoom. It uses the same formula as SetColumnChartZoom but with
        /// measured sizes, and columnChartGrid's laid-out size stands in for the CVM size as the
        /// container.
        /// </summary>
        private void ScaleColumnChart_Click(object sender, RoutedEventArgs e)
        {
            ColVM.ZoomScale = 0.5;

            double deviationX = 0;
            double deviationY = 0;


            double heightScale = CVM.HeightScale / 768d;
            double widthScale = CVM.WidthScale / 1366d;

            // Before layout, ActualWidth and ActualHeight are 0; then 0 < 0 is false and widthMax
            // and heightMax both come out 0.
            double widthMax = colChart.ActualWidth < (colVB.ActualWidth / widthScale) ? colChart.ActualWidth * widthScale : colVB.ActualWidth;
            double heightMax = colChart.ActualHeight < (colVB.ActualHeight / heightScale) ? colChart.ActualHeight * heightScale : colVB.ActualHeight;



            double operationalAreaWidth = Math.Abs((columnChartGrid.ActualWidth / 2) - (widthMax / 2) * ColVM.ZoomScale - deviationX);
            double operationalAreaHeight = Math.Abs((columnChartGrid.ActualHeight * 0.475) - (heightMax / 2) * ColVM.ZoomScale - deviationY) - 100;


            ColVM.TranslateX = operationalAreaWidth / ColVM.ZoomScale;
            ColVM.TranslateY = operationalAreaHeight / ColVM.ZoomScale;

            ColVM.Zoomed = true;
            colChart.BtnPanelVisible = true;
            colChart.Cursor = Cursors.Hand;
            colChart.DotTip = RainData.Properties.Resources.colbartip;
            colChart.TipVisible = CVM.NoticeBarVisible;
        }

        /// <summary>
        /// Leaving zoom goes entirely through ClearColumnScaleStatus.
        /// </summary>
        private void ScaleEnlarge_Click(object sender, ColumnControlRoutedEventArgs e)
        {
            ClearColumnScaleStatus();
        }

        /// <summary>
        /// Undoes the zoom state: scale back to 1, offsets to 0, and Zoomed false, which also stops
        /// the column drag handlers. It hides the button panel and tip, restores the arrow cursor,
        /// and then calls NTWinActivate(false) on the add-in.
        /// </summary>
        private void ClearColumnScaleStatus()
        {
            ColVM.ZoomScale = 1;
            ColVM.TranslateX = 0;
            ColVM.TranslateY = 0;
            ColVM.Zoomed = false;

            colChart.BtnPanelVisible = false;
            colChart.Cursor = Cursors.Arrow;
            colChart.TipVisible = false;

            RainClassroom.Globals.ThisAddIn.NTWinActivate(false);
        }

        private void CloseWindow_Click(object sender, ColumnControlRoutedEventArgs e)
        {
            HideColumnChart(true, true);
        }

        /// <summary>
        /// Starts a column-chart drag only for the left button while zoomed. The start point is
        /// measured in the Grid two levels up (sender to Viewbox to Grid), so the sender must be a
        /// ColumnControl in a Viewbox in a Grid. Otherwise an as-cast yields null and the next
        /// member access throws.
        /// </summary>
        private void ColumnChart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && ColVM.Zoomed)
            {
                ColumnControl tb = sender as ColumnControl;
                Viewbox parent = tb.Parent as Viewbox;
                Grid g = parent.Parent as Grid;
                colStartPoint = e.GetPosition(g);
                // A brush with alpha 1 gives columnChartGrid a practically invisible fill for the
                // duration of the drag; ColumnChart_MouseUp replaces it with Transparent.
                columnChartGrid.Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)); ;
            }
        }

        /// <summary>
        /// Each move applies only the delta since the previous event, because colStartPoint is
        /// advanced to the current point at the end whether or not the move was accepted.
        /// </summary>
        private void ColumnChart_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && colStartPoint.HasValue && ColVM.Zoomed)
            {
                ColumnControl tb = sender as ColumnControl;
                Viewbox parent = tb.Parent as Viewbox;
                Grid g = parent.Parent as Grid;
                colCurPoint = e.GetPosition(g);

                double heightScale = CVM.HeightScale / 768d;
                double widthScale = CVM.WidthScale / 1366d;

                // Same chart-size rule as the zoom methods, but taken from the sender's and its
                // Viewbox's measured sizes.
                double widthMax = tb.ActualWidth < (parent.ActualWidth / widthScale) ? tb.ActualWidth * widthScale : parent.ActualWidth;
                double heightMax = tb.ActualHeight < (parent.ActualHeight / heightScale) ? tb.ActualHeight * heightScale : parent.ActualHeight;

                double deviationX = 0;
                double deviationY = 0;

                // Pointer delta in grid pixels, converted to translation units. At ZoomScale 0.5,
                // a 40 pixel move adds 80.
                double transX = (colCurPoint.Value.X - colStartPoint.Value.X) / ColVM.ZoomScale;
                double transY = (colCurPoint.Value.Y - colStartPoint.Value.Y) / ColVM.ZoomScale;

                // Where the chart's offset would land in grid pixels after this move; it is used
                // only for the bounds check.
                double aimX = ColVM.TranslateX * ColVM.ZoomScale + (colCurPoint.Value.X - colStartPoint.Value.X);
                double aimY = ColVM.TranslateY * ColVM.ZoomScale + (colCurPoint.Value.Y - colStartPoint.Value.Y);

                // Horizontal bounds are symmetric: half the grid width minus half the scaled chart
                // width. Example: grid 1000 wide, widthMax 600, scale 0.5 gives -350 to 350. With
                // TranslateX 600 the offset is 300; a 40 pixel move aims at 340 and is applied,
                // while a 60 pixel move aims at 360 and is dropped.
                double operationalAreaWidthLimitMin = -Math.Abs((-g.ActualWidth / 2) + (widthMax / 2) * ColVM.ZoomScale + deviationX);
                double operationalAreaWidthLimitMax = Math.Abs((g.ActualWidth / 2) - (widthMax / 2) * ColVM.ZoomScale - deviationX);

                // Vertical bounds are asymmetric: the negative limit uses 52.5 percent of the
                // height and the positive one 47.5 percent, matching the 0.475 used when zooming.
                // Example: grid 800 high, heightMax 400, scale 0.5 gives -|-420 + 100| = -320 and
                // |380 - 100| = 280.
                double operationalAreaHeightLimitMin = -Math.Abs((-g.ActualHeight * 0.525) + (heightMax / 2) * ColVM.ZoomScale + deviationY);
                double operationalAreaHeightLimitMax = Math.Abs((g.ActualHeight * 0.475) - (heightMax / 2) * ColVM.ZoomScale - deviationY);

                // Each axis is checked on its own, so a diagonal drag that hits one edge still
                // slides along the other.
                if (aimX >= operationalAreaWidthLimitMin && aimX <= operationalAreaWidthLimitMax)
                {
                    ColVM.TranslateX += transX;
                }

                if (aimY >= operationalAreaHeightLimitMin && aimY <= operationalAreaHeightLimitMax)
                {
                    ColVM.TranslateY += transY;
                }

                colStartPoint = colCurPoint;
            }
        }

        /// <summary>
        /// Clearing colStartPoint makes further moves do nothing until the next left press, and the
        /// grid background goes back to Transparent.
        /// </summary>
        private void ColumnChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && ColVM.Zoomed)
            {
                colStartPoint = null;
                columnChartGrid.Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Pie-chart counterpart of the column drag, gated by PCVM.Zoomed and moving PCVM. It
        /// stores its points in the same colStartPoint and colCurPoint fields as the column chart
        /// and also expects a ColumnControl sender inside a Viewbox inside a Grid.
        /// </summary>
        private void PieColumnChart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && PCVM.Zoomed)
            {
                ColumnControl tb = sender as ColumnControl;
                Viewbox parent = tb.Parent as Viewbox;
                Grid g = parent.Parent as Grid;
                colStartPoint = e.GetPosition(g);
                pieChartGrid.Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)); ;
            }
        }

        /// <summary>
        /// Same delta conversion and bound rule as ColumnChart_MouseMove, applied to PCVM's
        /// ZoomScale and translations.
        /// </summary>
        private void PieColumnChart_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && colStartPoint.HasValue && PCVM.Zoomed)
            {
                ColumnControl tb = sender as ColumnControl;
                Viewbox parent = tb.Parent as Viewbox;
                Grid g = parent.Parent as Grid;
                colCurPoint = e.GetPosition(g);

                double heightScale = CVM.HeightScale / 768d;
                double widthScale = CVM.WidthScale / 1366d;

                double widthMax = tb.ActualWidth < (parent.ActualWidth / widthScale) ? tb.ActualWidth * widthScale : parent.ActualWidth;
                double heightMax = tb.ActualHeight < (parent.ActualHeight / heightScale) ? tb.ActualHeight * heightScale : parent.ActualHeight;

                double deviationX = 0;
                double deviationY = 0;

                double transX = (colCurPoint.Value.X - colStartPoint.Value.X) / PCVM.ZoomScale;
                double transY = (colCurPoint.Value.Y - colStartPoint.Value.Y) / PCVM.ZoomScale;

                double aimX = PCVM.TranslateX * PCVM.ZoomScale + (colCurPoint.Value.X - colStartPoint.Value.X);
                double aimY = PCVM.TranslateY * PCVM.ZoomScale + (colCurPoint.Value.Y - colStartPoint.Value.Y);

                double operationalAreaWidthLimitMin = -Math.Abs((-g.ActualWidth / 2) + (widthMax / 2) * PCVM.ZoomScale + deviationX);
                double operationalAreaWidthLimitMax = Math.Abs((g.ActualWidth / 2) - (widthMax / 2) * PCVM.ZoomScale - deviationX);

                double operationalAreaHeightLimitMin = -Math.Abs((-g.ActualHeight * 0.525) + (heightMax / 2) * PCVM.ZoomScale + deviationY);
                double operationalAreaHeightLimitMax = Math.Abs((g.ActualHeight * 0.475) - (heightMax / 2) * PCVM.ZoomScale - deviationY);

                if (aimX >= operationalAreaWidthLimitMin && aimX <= operationalAreaWidthLimitMax)
                {
                    PCVM.TranslateX += transX;
                }

                if (aimY >= operationalAreaHeightLimitMin && aimY <= operationalAreaHeightLimitMax)
                {
                    PCVM.TranslateY += transY;
                }

                // Advancing the start point even when an axis was rejected throws away the
                // rejected part of the move instead of letting it build up.
                colStartPoint = colCurPoint;
            }
        }

        /// <summary>
        /// Clearing the shared colStartPoint also ends a column-chart drag in progress, since
        /// ColumnChart_MouseMove requires it to have a value.
        /// </summary>
        private void PieColumnChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && PCVM.Zoomed)
            {
                colStartPoint = null;
                pieChartGrid.Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        #endregion

        #region 点名缩放
        /// <summary>
        /// Roll-call drag start, measured in callGrid and taken only for the left button while
        /// RCTVM.Zoomed is true.
        /// </summary>
        private void RollcallTitle_MouseLButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && RCTVM.Zoomed)
            {
                rcStartPoint = e.GetPosition(callGrid);

            }
        }
        /// <summary>
        /// Drags the zoomed roll-call view. Positions come from callGrid directly rather than by
        /// walking up from the sender.
        /// </summary>
        private void RollcallTitle_MouseMove(object sender, MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed && rcStartPoint.HasValue && RCTVM.Zoomed)
            {
                Grid g = callGrid;
                rcCurPoint = e.GetPosition(g);

                double deviationX = 0;
                double deviationY = 0;


                // Same conversion as the chart drags: the delta divided by RCTVM.ZoomScale gives
                // translation units, and the aim is the current offset times ZoomScale plus the
                // raw delta.
                double transX = (rcCurPoint.Value.X - rcStartPoint.Value.X) / RCTVM.ZoomScale;
                double transY = (rcCurPoint.Value.Y - rcStartPoint.Value.Y) / RCTVM.ZoomScale;

                double aimX = RCTVM.TranslateX * RCTVM.ZoomScale + (rcCurPoint.Value.X - rcStartPoint.Value.X);
                double aimY = RCTVM.TranslateY * RCTVM.ZoomScale + (rcCurPoint.Value.Y - rcStartPoint.Value.Y);

                // The allowed range on each side is half the difference between the CVM size and
                // rollcallVb's declared size. Example: CVM.WidthScale 1366 and rollcallVb.Width
                // 800 allow aimX from -283 to 283. When rollcallVb equals the CVM size, as
                // SetRollCallUnzoom sets it, the range shrinks to 0 to 0.
                double operationalAreaWidthLimitMin = -Math.Abs((CVM.WidthScale - rollcallVb.Width) / 2 + deviationX);
                double operationalAreaWidthLimitMax = Math.Abs(((CVM.WidthScale - rollcallVb.Width) / 2) - deviationX);

                // Vertical bounds here are symmetric, unlike the 0.475 and 0.525 split of the
                // chart drags.
                double operationalAreaHeightLimitMin = -Math.Abs(((CVM.HeightScale - rollcallVb.Height) / 2) + deviationY);
                double operationalAreaHeightLimitMax = Math.Abs(((CVM.HeightScale - rollcallVb.Height) / 2) - deviationY);

                if (aimX >= operationalAreaWidthLimitMin && aimX <= operationalAreaWidthLimitMax)
                {
                    RCTVM.TranslateX += transX;
                }

                if (aimY >= operationalAreaHeightLimitMin && aimY <= operationalAreaHeightLimitMax)
                {
                    RCTVM.TranslateY += transY;
                }

                // Advanced unconditionally, as in the chart drags, so a rejected move is
                // discarded.
                rcStartPoint = rcCurPoint;
            }
        }

        /// <summary>
        /// Clearing rcStartPoint stops moves from applying until the next left-button press.
        /// </summary>
        private void RollcallTitle_MouseLButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && RCTVM.Zoomed)
            {
                rcStartPoint = null;
            }
        }
        #endregion

        #region 魔法盒子

        /// <summary>
        /// Builds the magic-box tool buttons and the appBtn tooltip, wires the click handlers and
        /// screen-capture events, and binds the shown list to boxList. Each call subscribes the
        /// screen-capture and appBtn handlers again and replaces every button and the list.
        /// </summary>
        public void InitMagicBox()
        {
            screenCaputre.ScreenCaputred += new EventHandler<ScreenCaputredEventArgs>(OnScreenCaputred);
            screenCaputre.ScreenCaputreCancelled += new EventHandler<EventArgs>(OnScreenCaputreCancelled);

            // Shared metrics, in device-independent pixels, applied to every ImageVButton below.
            double buttonHeight = 72;
            double buttonWidth = 62;
            double fontSize = 12;
            double imageHeight = 38;

            // The appBtn tooltip holds a white label with the appbtntip text, shifted 9 down by
            // VerticalOffset.
            appTipLabel = new System.Windows.Controls.Label()
            {
                Margin = new Thickness(24, 0, 24, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.White),
                Content = RainData.Properties.Resources.appbtntip,
                FontSize = 16
            };

            appBtnTTip = new ToolTip();
            appBtnTTip.VerticalOffset = 9;
            appBtnTTip.Content = appTipLabel;
            appBtn.ToolTip = appBtnTTip;
            popUpLeft = false;

            // One brush instance is shared by all the buttons.
            Brush whiteFontColor = new SolidColorBrush(Colors.White);

            BeginLiveBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.livestart,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.beginlive),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            // BeginInteractBtn and InteractSettingBtn use the same meeting image and differ only
            // in text and click handler.
            BeginInteractBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.interactstart,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainClassroom.Properties.Resources.meeting),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            InteractSettingBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.on_meeting,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainClassroom.Properties.Resources.meeting),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            EndLiveBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.turnofflive,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.close_live),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            LiveSetBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.liveset,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.settings),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            LiveBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.startonlive,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.bonlive),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            VideoLiveBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.livestreaming,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.live_video),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            MinLiveBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.smallwindow,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.min_live),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            // DanmuBtn and PostBtn set UnreadDotMargin (7 from the top, 15 from the right); no
            // other button here sets it.
            DanmuBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.boxdanmu,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.danmus),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight,
                UnreadDotMargin = new Thickness(0,7,15,0)
            };
            PostBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.boxpost,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.posts),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight,
                UnreadDotMargin = new Thickness(0,7,15,0)
            };
            ScreenSBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.screensnap,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.screenshot),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            QRCodeBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.qrcode,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.qr_code),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            WhiteBoardBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.whiteboards,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.whiteboard),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            MuteBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.onmute,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.mute),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            RandomCallBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.rollcall,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.r_rollcall),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };
            SettingBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.livesetting,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.settings),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };

            NotifyBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.inform,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.notification),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };

            SwitchBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.Switch,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.switch1),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };

            LaserBtn = new ImageVButton()
            {
                Text = RainData.Properties.Resources.laser,
                Image = Rain.Data.ImageUtils.BitmapToImageSource(RainData.Properties.Resources.laserentry),
                Height = buttonHeight,
                Width = buttonWidth,
                FontSize = fontSize,
                FontColor = whiteFontColor,
                ImageHeight = imageHeight
            };

            // Only these eight buttons, plus the whiteboard when supported, go into the list shown
            // in boxList. The other buttons built above are created and wired but not added here.
            btList = new ObservableCollection<ImageVButton>();
            btList.Add(BeginLiveBtn);
            btList.Add(BeginInteractBtn);
            btList.Add(DanmuBtn);
            btList.Add(PostBtn);
            btList.Add(ScreenSBtn);
            btList.Add(QRCodeBtn);
            btList.Add(RandomCallBtn);
            btList.Add(LaserBtn);

            // The whiteboard entry depends on IsWhiteBoardSupported at the time of this call;
            // WhiteBoardBtn still gets its click handler either way.
            if (Rain.Conf.FuncStatus.IsWhiteBoardSupported)
            {
                btList.Add(WhiteBoardBtn);
            }

            // Handlers are attached to every button, listed or not, so a button added to btList
            // later already responds to clicks.
            BeginLiveBtn.Click += BeginLiveBtn_Click;
            BeginInteractBtn.Click += BeginInteractBtn_Click;
            InteractSettingBtn.Click += InteractSettingBtn_Click;
            EndLiveBtn.Click += EndLiveBtn_Click;
            LiveSetBtn.Click += LiveSetBtn_Click;
            LiveBtn.Click += LiveBtn_Click;
            VideoLiveBtn.Click += VideoLiveBtn_Click;
            MinLiveBtn.Click += MinLiveBtn_Click;
            MuteBtn.Click += LiveMuteBtn_Click;
            NotifyBtn.Click += NotifyBtn_Click;
            SwitchBtn.Click += SwitchBtn_Click;
            DanmuBtn.Click += DanmuBtn_Click;
            PostBtn.Click += PostBtn_Click;
            ScreenSBtn.Click += ScreenSBtn_Click;
            QRCodeBtn.Click += QRCodeBtn_Click;
            WhiteBoardBtn.Click += WhiteBoardBtn_Click;
            RandomCallBtn.Click += RandomCallBtn_Click;
            SettingBtn.Click += SettingBtn_Click;
            LaserBtn.Click += LaserBtn_Click;

            // endliveBtn and endmeetingBtn, separate elements from EndLiveBtn above, start
            // collapsed.
            endliveBtn.Visibility = Visibility.Collapsed;
            endmeetingBtn.Visibility = Visibility.Collapsed;

            // boxList renders btList itself, so adding or removing items in this
            // ObservableCollection updates the box.
            boxList.ItemsSource = btList;


            // Passing true for handledEventsToo makes the MagicBox mouse handlers run even when
            // appBtn or a child has already marked the event handled, which a plain event
            // subscription would miss.
            appBtn.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(MagicBox_MouseLeftButtonDown), true);
            appBtn.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(MagicBox_MouseMove), true);
            appBtn.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(MagicBox_MouseLeftButtonUp), true);
        }

        /// <summary>
        /// Opens the meeting panel and sets MCBVM.BoxOpen to false in the same step.
        /// </summary>
        private void InteractSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            meetingPanel.Visibility = Visibility.Visible;
            MCBVM.BoxOpen = false;
        }

        /// <summary>
        /// Creates the RTC engine for RainLiveUtils.CurEngineType, initializes it with appID and
        /// subscribes this class's Events_ handlers. It returns true only if the engine exists and
        /// Initialize returned true; any exception is logged and yields false.
        /// </summary>
        private bool InitRtcEngine(string appID)
        {
            bool result = false;
            try
            {
                // If creation returns null, the Initialize call below throws, and the catch turns
                // that into a false result.
                _rtcEngine = RainRtcEngine.CreateRtcEngine(RainLiveUtils.CurEngineType);

                // The Kwai engine needs the app name, app version and the active lesson's
                // IdentityId set before Initialize is called.
                if (RainLiveUtils.CurEngineType == RainLiveUtils.EngineType.KWAI)
                {
                    (_rtcEngine as RainKwaiRtcEngine).SetParamsBeforeInit(_meetingConfig.AppName, _meetingConfig.AppVersion, RainClassroom.Globals.ThisAddIn.ActiveLesson.IdentityId);
                }

                bool initResult = _rtcEngine.Initialize(appID);

                // The handlers are attached whether or not initResult is true.
                _rtcEngine.OnJoinChannelSuccess += Events_OnJoinChannelSuccess;
                _rtcEngine.OnRejoinChannelSuccess += Events_OnRejoinChannelSuccess;
                _rtcEngine.OnUserJoined += Events_OnUserJoined;
                _rtcEngine.OnUserOffline += Events_OnUserOffline;
                _rtcEngine.OnRemoteVideoStateChanged += Events_OnRemoteVideoStateChanged;
                _rtcEngine.OnRemoteAudioStateChanged += Events_OnRemoteAudioStateChanged;
                _rtcEngine.OnMuteLocalVideo += Events_OnMuteLocalVideo;
                _rtcEngine.OnScreenCaptureStarted += Events_OnScreenCaptureStarted;
                _rtcEngine.OnScreenCaptureStoped += Events_OnScreenCaptureStoped;
                _rtcEngine.OnAudioVolumeIndication += Events_OnAudioVolumeIndication;
                _rtcEngine.OnTestMicVolume += Events_OnTestMicVolume;
                _rtcEngine.OnTestSpeakerVolume += Events_OnTestSpeakerVolume;
                _rtcEngine.OnAudioDeviceCaptureVolumeChanged += Events_OnAudioDeviceCaptureVolumeChanged;
                _rtcEngine.OnAudioDevicePlayoutVolumeChanged += Events_OnAudioDevicePlayoutVolumeChanged;
                _rtcEngine.OnFirstVideoFrame += Events_OnFirstVideoFrame;
                _rtcEngine.OnSendFirstLocalVideoFrame += Events_OnSendFirstLocalVideoFrame;
                _rtcEngine.OnSendFirstLocalAudioFrame += Events_OnSendFirstLocalAudioFrame;
                // Local video is enabled, and the user's MM.VideoOn flag is forced to true when MM
                // exists.
                _rtcEngine.EnableLocalVideo(true);
                if (RainClassroom.Globals.ThisAddIn.ActiveUser.MM != null && RainClassroom.Globals.ThisAddIn.ActiveUser.MM.VideoOn == false)
                {
                    RainClassroom.Globals.ThisAddIn.ActiveUser.MM.VideoOn = true;
                }
                result = (_rtcEngine != null && initResult);

                // The ShareRectWindow is created on the first call and reused by later calls.
                if (rectWindow == null)
                {
                    rectWindow = new ShareRectWindow();
                }
            }
            catch (Exception ex)
            {
                // Both the exception and its inner exception are written at ERROR level; result
                // stays false.
                RainClassroom.Globals.ThisAddIn.log(ex.ToString(), Definations.LogLevel.ERROR);
                if (ex.InnerException != null)
                {
                    RainClassroom.Globals.ThisAddIn.log(ex.InnerException.ToString(), Definations.LogLevel.ERROR);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs on the first local audio frame. It acts only when no transcoding exists yet and the
        /// engine has joined; it starts CDN publishing and then resets the transcoding layout.
        /// </summary>
        private void Events_OnSendFirstLocalAudioFrame()
        {
            if (_transcoding == null && _rtcEngine.IsJoined())
            {
                StartPublishCDNStream();
                //TCloud本身不会发布摄像头RTMP流，必须以转码方式发布。我们这里判断如果本地未开启摄像头，说明只有屏幕分享在发布，并在此时重置转码
                bool cameraResetUsed = false;
                // The _transcoding check here happens after StartPublishCDNStream has returned. On
                // Tencent, with no local video frame sent, MM.VideoOn false, and neither camera
                // nor screen shown, the layout is reset once with _meetingShowCamera temporarily
                // true.
                if (_transcoding != null && RainLiveUtils.CurEngineType == RainLiveUtils.EngineType.TENCENT && !_meetingFirstLocalVideoFramePublished
                    && !RainClassroom.Globals.ThisAddIn.ActiveUser.MM.VideoOn && _rtcEngine is RainTencentRtcCloud
                    && _meetingShowCamera == false && _meetingShowScreen == false)
                {
                    cameraResetUsed = true;
                    _meetingShowCamera = true;

                    ResetMeetingTranscoding();
                }

                // The flag is restored before the second ResetMeetingTranscoding, so that reset
                // sees the camera as off again. On any other path only that single reset runs.
                if(cameraResetUsed)
                {
                    _meetingShowCamera = false;
                }

                ResetMeetingTranscoding();
            }
        }

        private void Events_OnFirstVideoFrame(string userId, int streamType, int width, int height)
        {
        }

        /// <summary>
        /// Records that a local video frame has gone out, which OnScreenCaptureStarted and an
        /// unmute rely on. It is set for every stream type, before the switch.
        /// </summary>
        private void Events_OnSendFirstLocalVideoFrame(int streamType)
        {
            _meetingFirstLocalVideoFramePublished = true;

            //注意这个事件，还会在屏幕分享开启的时候发生，因此还需要判断streamType
            switch (streamType)
            {
                // Camera stream: publishing and the camera flag change only happen after joining,
                // and the layout is reset only when the flag actually flips.
                case (int)VideoStreamType.VIDEO_HIGH:
                    {
                        //也会在非连麦状态下触发。判断条件同Join
                        if (_rtcEngine.IsJoined())
                        {
                            StartPublishCDNStream();
                            if (!_meetingShowCamera)
                            {
                                _meetingShowCamera = true;

                                ResetMeetingTranscoding();
                            }
                        }
                    }
                    break;
                // Screen stream: publishing and the screen flag change happen without the IsJoined
                // check used for the camera.
                case (int)VideoStreamType.VIDEO_SCREEN_HIGH:
                    {
                        StartPublishCDNStream();
                        if (!_meetingShowScreen)
                        {
                            _meetingShowScreen = true;

                            ResetMeetingTranscoding();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// When screen capture stops, the screen leaves the layout if it was shown; the reason code
        /// is not used.
        /// </summary>
        private void Events_OnScreenCaptureStoped(int reason)
        {
            if (_meetingShowScreen)
            {
                _meetingShowScreen = false;

                ResetMeetingTranscoding();
            }
        }

        /// <summary>
        /// Before any local video frame has gone out, this does nothing. In that case the screen
        /// flag is set by Events_OnSendFirstLocalVideoFrame for the screen stream.
        /// </summary>
        private void Events_OnScreenCaptureStarted()
        {
            if (_meetingShowScreen == false && _meetingFirstLocalVideoFramePublished)
            {
                _meetingShowScreen = true;

                ResetMeetingTranscoding();
            }
        }

        /// <summary>
        /// Mute changes are ignored when not joined. Muting removes a shown camera; unmuting adds
        /// it back only after a first local video frame was sent. A change that leaves the flag as
        /// it was triggers no reset.
        /// </summary>
        private void Events_OnMuteLocalVideo(bool muted)
        {
            if (_rtcEngine.IsJoined())
            {
                if (muted && _meetingShowCamera)
                {
                    _meetingShowCamera = false;

                    ResetMeetingTranscoding();
                }
                else if (!muted && _meetingShowCamera == false && _meetingFirstLocalVideoFramePublished)
                {
                    _meetingShowCamera = true;

                    ResetMeetingTranscoding();
                }
            }
        }
        #endregion
    }
}
