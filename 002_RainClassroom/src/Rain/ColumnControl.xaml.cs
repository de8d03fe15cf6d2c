/*
 * Lays out a vertical bar chart of ColumnData items and the legend, sizes and tips around it.
 * ShowData runs VerticleShow on the UI thread. VerticleShow picks column, label and font sizes
 * from the item count, sets each bar's length from the participant count or a rounded grid
 * interval, works out percentages, then binds one shared collection to three item lists. The
 * highlight methods change IsHighlight on that same collection, so they act on whatever was shown
 * last. Two bubbling routed events pass the scale and close button clicks up to parent elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.Globalization;
using Font = System.Drawing.Font;
using Color = System.Drawing.Color;
using System.Windows.Threading;
using RainData;

namespace Rain
{
    /// <summary>
    /// ColumnControl.xaml 的交互逻辑
    /// </summary>
    public partial class ColumnControl : UserControl
    {
        #region 构造函数

        public ColumnControl()
        {
            InitializeComponent();
        }

        #endregion


        #region 事件

        // Declare the event using EventHandler<T>   
        public static readonly RoutedEvent ScaleEnlargeRoutedEvent = EventManager.RegisterRoutedEvent("ScaleEnlarge", RoutingStrategy.Bubble, typeof(EventHandler<ColumnControlRoutedEventArgs>), typeof(ColumnControl));
        /// <summary>
        /// Bubbles up from this control, so any parent element can handle it. Scale_Click raises it
        /// with this control as the source.
        /// </summary>
        public event EventHandler<ColumnControlRoutedEventArgs> ScaleEnlarge
        {
            add
            {
                this.AddHandler(ScaleEnlargeRoutedEvent, value);

            }
            remove
            {
                this.RemoveHandler(ScaleEnlargeRoutedEvent, value);
            }
        }

        

        // Declare the event using EventHandler<T>   
        public static readonly RoutedEvent CloseWinRoutedEvent = EventManager.RegisterRoutedEvent("CloseWin", RoutingStrategy.Bubble, typeof(EventHandler<ColumnControlRoutedEventArgs>), typeof(ColumnControl));
        /// <summary>
        /// Bubbles up like ScaleEnlarge. Close_Click raises it with this control as the source.
        /// </summary>
        public event EventHandler<ColumnControlRoutedEventArgs> CloseWin
        {
            add
            {
                this.AddHandler(CloseWinRoutedEvent, value);

            }
            remove
            {
                this.RemoveHandler(CloseWinRoutedEvent, value);
            }
        }

        #endregion

        #region Dependency Property

        /// <summary>
        /// 对照的col
        /// </summary>
        public static readonly DependencyProperty CompareColumnProperty =
            DependencyProperty.Register("CompareColumn", typeof(ColumnData), typeof(ColumnControl));
        public ColumnData CompareColumn
        {
            get { return (ColumnData)GetValue(CompareColumnProperty); }

            set { SetValue(CompareColumnProperty, value); }
        }


        /// <summary>
        /// columngrid的宽度
        /// </summary>
        public static readonly DependencyProperty ColumnGridWidthProperty =
            DependencyProperty.Register("ColumnGridWidth", typeof(double), typeof(ColumnControl));
        /// <summary>
        /// Registered without metadata, so this double and the others below it read 0 until
        /// VerticleShow assigns them.
        /// </summary>
        public double ColumnGridWidth
        {
            get { return (double)GetValue(ColumnGridWidthProperty); }

            set { SetValue(ColumnGridWidthProperty, value); }
        }

        /// <summary>
        /// 柱体的宽度
        /// </summary>
        public static readonly DependencyProperty ColumnWidthProperty =
            DependencyProperty.Register("ColumnWidth", typeof(double), typeof(ColumnControl));
        public double ColumnWidth
        {
            get { return (double)GetValue(ColumnWidthProperty); }

            set { SetValue(ColumnWidthProperty, value); }
        }

        /// <summary>
        /// 柱体的margin
        /// </summary>
        public static readonly DependencyProperty ColumnMarginProperty =
            DependencyProperty.Register("ColumnMargin", typeof(Thickness), typeof(ColumnControl));
        public Thickness ColumnMargin
        {
            get { return (Thickness)GetValue(ColumnMarginProperty); }

            set { SetValue(ColumnMarginProperty, value); }
        }

        /// <summary>
        /// label的宽度
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty =
            DependencyProperty.Register("LabelWidth", typeof(double), typeof(ColumnControl));
        public double LabelWidth
        {
            get { return (double)GetValue(LabelWidthProperty); }

            set { SetValue(LabelWidthProperty, value); }
        }

        /// <summary>
        /// label的高度
        /// </summary>
        public static readonly DependencyProperty LabelHeightProperty =
            DependencyProperty.Register("LabelHeight", typeof(double), typeof(ColumnControl));
        public double LabelHeight
        {
            get { return (double)GetValue(LabelHeightProperty); }

            set { SetValue(LabelHeightProperty, value); }
        }

        /// <summary>
        /// label的margin
        /// </summary>
        public static readonly DependencyProperty LabelMarginProperty =
            DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(ColumnControl));
        public Thickness LabelMargin
        {
            get { return (Thickness)GetValue(LabelMarginProperty); }

            set { SetValue(LabelMarginProperty, value); }
        }

        /// <summary>
        /// 文字的margin
        /// </summary>
        public static readonly DependencyProperty LabelTextMarginProperty =
            DependencyProperty.Register("LabelTextMargin", typeof(Thickness), typeof(ColumnControl));
        public Thickness LabelTextMargin
        {
            get { return (Thickness)GetValue(LabelTextMarginProperty); }

            set { SetValue(LabelTextMarginProperty, value); }
        }

        /// <summary>
        /// 备注的宽度
        /// </summary>
        public static readonly DependencyProperty DescriptWidthProperty =
            DependencyProperty.Register("DescriptWidth", typeof(double), typeof(ColumnControl));
        public double DescriptWidth
        {
            get { return (double)GetValue(DescriptWidthProperty); }

            set { SetValue(DescriptWidthProperty, value); }
        }

        /// <summary>
        /// 备注高度
        /// </summary>
        public static readonly DependencyProperty DescriptHeightProperty =
            DependencyProperty.Register("DescriptHeight", typeof(double), typeof(ColumnControl));
        public double DescriptHeight
        {
            get { return (double)GetValue(DescriptHeightProperty); }

            set { SetValue(DescriptHeightProperty, value); }
        }

        /// <summary>
        /// 备注字号
        /// </summary>
        public static readonly DependencyProperty DescriptFontSizeProperty =
            DependencyProperty.Register("DescriptFontSize", typeof(double), typeof(ColumnControl));
        public double DescriptFontSize
        {
            get { return (double)GetValue(DescriptFontSizeProperty); }

            set { SetValue(DescriptFontSizeProperty, value); }
        }

        /// <summary>
        /// 提示的visible
        /// </summary>
        public static readonly DependencyProperty TipVisibleProperty =
            DependencyProperty.Register("TipVisible", typeof(bool), typeof(ColumnControl));
        /// <summary>
        /// The tippanel visibility is changed in this CLR wrapper, so it only follows assignments
        /// made through this property. A value set through SetValue or a binding updates the
        /// dependency property but leaves tippanel as it was.
        /// </summary>
        public bool TipVisible
        {
            get { return (bool)GetValue(TipVisibleProperty); }

            set {
                // True shows the panel. False uses Hidden rather than Collapsed, so the panel
                // keeps its layout space.
                if (value)
                {
                    tippanel.Visibility = Visibility.Visible;
                }
                else
                {
                    tippanel.Visibility = Visibility.Hidden;
                }
                SetValue(TipVisibleProperty, value);
            }
        }

        /// <summary>
        /// 左侧label的visible
        /// </summary>
        public static readonly DependencyProperty LLableVisibleProperty =
            DependencyProperty.Register("LLableVisible", typeof(bool), typeof(ColumnControl));
        public bool LLableVisible
        {
            get { return (bool)GetValue(LLableVisibleProperty); }

            set { SetValue(LLableVisibleProperty, value); }
        }

        /// <summary>
        /// 正确数
        /// </summary>
        public static readonly DependencyProperty DotTipProperty =
            DependencyProperty.Register("DotTip", typeof(string), typeof(ColumnControl));
        public string DotTip
        {
            get { return (string)GetValue(DotTipProperty); }

            set { SetValue(DotTipProperty, value); }
        }

        /// <summary>
        /// 提交数
        /// </summary>
        public static readonly DependencyProperty SubmitNumProperty =
            DependencyProperty.Register("SubmitNum", typeof(string), typeof(ColumnControl));
        public string SubmitNum
        {
            get { return (string)GetValue(SubmitNumProperty); }

            set { SetValue(SubmitNumProperty, value); }
        }

        /// <summary>
        /// 柱体中label的字号
        /// </summary>
        public static readonly DependencyProperty ColFontSizeProperty =
            DependencyProperty.Register("ColFontSize", typeof(double), typeof(ColumnControl));
        public double ColFontSize
        {
            get { return (double)GetValue(ColFontSizeProperty); }

            set { SetValue(ColFontSizeProperty, value); }
        }

        /// <summary>
        /// 正确数和总数字号
        /// </summary>
        public static readonly DependencyProperty SumFontSizeProperty =
            DependencyProperty.Register("SumFontSize", typeof(double), typeof(ColumnControl));
        public double SumFontSize
        {
            get { return (double)GetValue(SumFontSizeProperty); }

            set { SetValue(SumFontSizeProperty, value); }
        }

        /// <summary>
        /// 正确率的字号
        /// </summary>
        public static readonly DependencyProperty PrecisionFontSizeProperty =
            DependencyProperty.Register("PrecisionFontSize", typeof(double), typeof(ColumnControl));
        public double PrecisionFontSize
        {
            get { return (double)GetValue(PrecisionFontSizeProperty); }

            set { SetValue(PrecisionFontSizeProperty, value); }
        }

        /// <summary>
        /// 高亮选项
        /// </summary>
        public static readonly DependencyProperty HLabelProperty =
            DependencyProperty.Register("HLabel", typeof(string), typeof(ColumnControl));
        public string HLabel
        {
            get { return (string)GetValue(HLabelProperty); }

            set { SetValue(HLabelProperty, value); }
        }

        /// <summary>
        /// 普通选项
        /// </summary>
        public static readonly DependencyProperty NLabelProperty =
            DependencyProperty.Register("NLabel", typeof(string), typeof(ColumnControl));
        public string NLabel
        {
            get { return (string)GetValue(NLabelProperty); }

            set { SetValue(NLabelProperty, value); }
        }

        /// <summary>
        /// 未提交选项
        /// </summary>
        public static readonly DependencyProperty BLabelProperty =
            DependencyProperty.Register("BLabel", typeof(string), typeof(ColumnControl));
        public string BLabel
        {
            get { return (string)GetValue(BLabelProperty); }

            set { SetValue(BLabelProperty, value); }
        }

        /// <summary>
        /// 改变问题类型，备注列是否可见
        /// </summary>
        public static readonly DependencyProperty DescriptVisibleProperty =
            DependencyProperty.Register("DescriptVisible", typeof(Visibility), typeof(ColumnControl));
        public Visibility DescriptVisible
        {
            get { return (Visibility)GetValue(DescriptVisibleProperty); }

            set { SetValue(DescriptVisibleProperty, value); }
        }

        /// <summary>
        /// 是否统一左侧的label
        /// </summary>
        public static readonly DependencyProperty UnifyLabelProperty =
            DependencyProperty.Register("UnifyLabel", typeof(bool), typeof(ColumnControl));
        public bool UnifyLabel
        {
            get { return (bool)GetValue(UnifyLabelProperty); }

            set { SetValue(UnifyLabelProperty, value); }
        }

        /// <summary>
        /// 全屏显示时，放大缩小按钮是否可见
        /// </summary>
        public static readonly DependencyProperty BtnPanelVisibleProperty =
            DependencyProperty.Register("BtnPanelVisible", typeof(bool), typeof(ColumnControl));
        /// <summary>
        /// Both branches fix Width at 1302, and VerticleShow reads that width when it measures bar
        /// lengths. True shows ccpanel and backBorder, hides shadowBorder and moves focus to
        /// scaleBtn. False does the reverse and moves no focus.
        /// </summary>
        public bool BtnPanelVisible
        {
            get { return (bool)GetValue(BtnPanelVisibleProperty); }

            set
            {
                if (value)
                {
                    Width = 1302;
                    ccpanel.Visibility = Visibility.Visible;
                    backBorder.Visibility = Visibility.Visible;
                    shadowBorder.Visibility = Visibility.Hidden;
                    scaleBtn.Focus();
                }
                else
                {
                    Width = 1302;
                    ccpanel.Visibility = Visibility.Hidden;
                    backBorder.Visibility = Visibility.Hidden;
                    shadowBorder.Visibility = Visibility.Visible;
                }
                SetValue(BtnPanelVisibleProperty, value);
            }
        }


        #endregion

        #region 私有变量

        private const double dMaxNum = 6;
        private const double dInterval = 1;

        /// <summary>
        /// Used by calcInterval both as the number of grid steps and as the decimal base. The
        /// literal 10 in VerticleShow and calInterval has the same value.
        /// </summary>
        public const int GRID_NUM = 10;

        #endregion


        #region 方法

        private Dictionary<Path, ColumnData> pathDictionary = new Dictionary<Path, ColumnData>();

        /// <summary>
        /// Holds the items last shown. VerticleShow adds the caller's item objects themselves, not
        /// copies, and binds this collection to vRectList, vLabelList and vNumList.
        /// </summary>
        private ObservableCollection<ColumnData> data = new ObservableCollection<ColumnData>();

        /// <summary>
        /// Detaches all three lists but leaves the data collection filled. ShowHighLight and
        /// HideHighLight still change the old items after this call.
        /// </summary>
        public void ClearData()
        {
            vRectList.ItemsSource = null;
            vLabelList.ItemsSource = null;
            vNumList.ItemsSource = null;
        }

        /// <summary>
        /// Gives keyboard focus to the scale button, as the BtnPanelVisible setter does when it
        /// shows the panel.
        /// </summary>
        public void SetScaleFocus()
        {
            scaleBtn.Focus();
        }

        /// <summary>
        /// Matches by substring. For example, name "AB" highlights items named "A" and "B". Items
        /// that don't match keep their current flag, so call HideHighLight first to replace a
        /// highlight rather than add to it. A null name throws once at least one item is shown.
        /// </summary>
        public void ShowHighLight(string name)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (name.Contains(data[i].Name))
                {
                    data[i].IsHighlight = true;
                }
            }
        }

        /// <summary>
        /// Clears IsHighlight on every item in the shown collection.
        /// </summary>
        public void HideHighLight()
        {
            for (int i = 0; i < data.Count; i++)
            {
                data[i].IsHighlight = false;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs VerticleShow on the control's UI thread and blocks until it ends,
        /// so a background thread may call this.
        /// </summary>
        public void ShowData(ObservableCollection<ColumnData> data, SumData sumary)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                VerticleShow(data, sumary);
            }), new object[0]);
            
        }

        /// <summary>
        /// labelCol.ActualWidth is subtracted in VerticleShow when it works out bar lengths, so a
        /// new width here changes bar lengths on the next ShowData after layout.
        /// </summary>
        public void SetLabelColWidth(double width)
        {
            labelCol.Width = new GridLength(width);
        }

        private void HorizontalShow(ObservableCollection<ColumnData> data)
        {
        }

        /// <summary>
        /// Steps run in this order: sizes from the item count, font sizes, the interval, per-item
        /// scale and percentage, the legend, then binding. The data parameter hides the field, so
        /// this.data is the field and data is the caller's collection.
        /// </summary>
        private void VerticleShow(ObservableCollection<ColumnData> data, SumData sumary)
        {
            DescriptHeight = 60; //备注高度
            DescriptWidth = 1000;

            // fWidth, 412, is the space shared out among the columns once there are five items or
            // more.
            int count = data.Count;
            double fWidth = 412;

            // Fewer than five items, including none, get fixed sizes with a 36 font. The rest get
            // an equal share fTemp = 412 / count.
            if (count < 5)
            {
                LabelWidth = 60;
                LabelHeight = 50;
                ColumnWidth = 40;
                ColFontSize = 36;
                ColumnMargin = new Thickness(0, 5, 0, 45);
                LabelMargin = new Thickness(0, 0, 0, 30);
                LabelTextMargin = new Thickness(0, 0, 0, 40);
                ColumnGridWidth = 90;
            }
            else
            {
                // Examples: 5 items give 82.4, 10 items give 41.2, 20 items give 20.6.
                double fTemp = fWidth / count;

                ColumnGridWidth = fTemp;

                // With a share of 60 or more, the column stays 40 wide and the rest becomes bottom
                // margin (5 items: margin 37.4). From 40 to 60 the column is the share minus 20
                // (10 items: 21.2). Below 40 it is the share minus 5, never under 5 (20 items:
                // 15.6).
                if (fTemp - 40 < 20)
                {
                    if (fTemp - 20 < 20)
                    {
                        ColumnWidth = fTemp - 5 > 0 ? fTemp - 5 : 5;
                        ColumnMargin = new Thickness(0, 0, 0, 5);
                    }
                    else
                    {
                        ColumnWidth = fTemp - 20;
                        ColumnMargin = new Thickness(0, 0, 0, 20);
                    }
                }
                else
                {
                    ColumnWidth = 40;
                    ColumnMargin = new Thickness(0, 5, 0, fTemp - 45);

                }


                // With a share of 80 or more, the square label stays 60 and the rest becomes
                // margin (5 items: 22.4). Above 40 it is the share minus 20 (6 items: about
                // 48.67). Otherwise it takes the whole share with no margin (20 items: 20.6).
                if (fTemp - 60 < 20)
                {
                    if (fTemp - 20 > 20)
                    {
                        LabelWidth = fTemp - 20;
                        LabelHeight = LabelWidth;
                        LabelMargin = new Thickness(0, 0, 0, 20);
                        LabelTextMargin = new Thickness(0, 0, 0, 20);
                    }
                    else
                    {
                        LabelWidth = fTemp;
                        LabelHeight = LabelWidth;
                        LabelMargin = new Thickness(0, 0, 0, 0);
                        LabelTextMargin = new Thickness(0, 0, 0, 0);
                    }
                }
                else
                {
                    LabelWidth = 60;
                    LabelHeight = LabelWidth;
                    LabelMargin = new Thickness(0, 0, 0, fTemp - 60);
                    LabelTextMargin = new Thickness(0, 0, 0, fTemp - 60);
                }

                // The font follows the label size: 60 gives 36, and 21.2 gives 12.72.
                ColFontSize = 0.6*LabelWidth;
            }

            // These sizes are set for both branches. A 36 column font gives 28.8 for the note and
            // sums, and 25.92 for the percentage (0.9 of 0.8).
            DescriptFontSize = ColFontSize*0.8;
            SumFontSize = ColFontSize*0.8;
            PrecisionFontSize = SumFontSize*0.9;
            // Emptied before it is refilled, so a repeated call never doubles the items.
            this.data.Clear();

            // The length left for bars is the control width minus the two side grid columns, read
            // from the last layout pass.
            double d_all = Width - labelCol.ActualWidth - numCol.ActualWidth;
            // An empty or null TPP shows as "100%".
            if (string.IsNullOrEmpty(sumary.TPP))
            {
                SubmitNum = "100%";
            }
            else
            {
                SubmitNum = sumary.TPP;
            }

            // With participants, the interval is a tenth of their number, so ten grid steps cover
            // all of them. With none, calInterval returns -1 and the interval comes from the
            // largest value instead.
            double adapteInterval = calInterval(sumary.Participants);
            if (adapteInterval < 0)
            {
                // Starting at 1 keeps the interval at least 1 when every value is 0 or less. The
                // cast to int drops any fraction.
                double max = 1;
                for (int i = 0; i < data.Count; i++)
                {
                    if (max < data[i].Value)
                    {
                        max = data[i].Value;
                    }
                }
                adapteInterval = calcInterval((int)max);
            }

            for (int i = 0; i < data.Count; i++)
            {
                // Value / interval * d_all / 10 puts one interval at a tenth of the bar length.
                // Example: 40 participants give interval 4, and a value of 10 gives 0.25 * d_all +
                // 1. The added 1 keeps a zero-value bar at height 1.
                data[i].HeightScale = data[i].Value/adapteInterval*d_all/10 + 1;
                // Percentages are computed only for items that ask for them and only when there
                // are participants, so the division never has zero as its divisor.
                if (data[i].ShowPrecision && sumary.Participants > 0)
                {
                    data[i].PrecisionD = data[i].Value/sumary.Participants;
                    // The p0 format gives a whole-number percentage, so 0.256 shows as 26 percent,
                    // in the current culture's pattern after the resource prefix.
                    data[i].Precision = RainData.Properties.Resources.colprecision + string.Format("{0:p0}", data[i].PrecisionD);
                    // Measured with the column font, so PrecisionStrLen follows ColFontSize as set
                    // above.
                    Size labSize = GetLabelSize(data[i].Precision);
                    data[i].PrecisionStrLen = labSize.Width;
                    // Items with ShowTotalLayer keep their current ColTextColor. For the others,
                    // 60 percent or more gives white text and less gives the item's own Color.
                    if (!data[i].ShowTotalLayer)
                    {
                        if (data[i].PrecisionD < 0.6)
                        {
                            data[i].ColTextColor = data[i].Color;
                        }
                        else
                        {
                            data[i].ColTextColor = Colors.White;
                        }
                    }
                    

                }
                this.data.Add(data[i]);
            }
            // Legend text is set before binding, so it already matches the new items when they
            // appear.
            SetLegendLabel(sumary);
            // The same collection goes to all three lists, so each bar, label and number comes
            // from one ColumnData object.
            vRectList.ItemsSource = this.data;
            vLabelList.ItemsSource = this.data;
            vNumList.ItemsSource = this.data;
        }

        /// <summary>
        /// Both choice types show the highlight legend only when ShowAnswer is set. Polling types
        /// put the third legend text in HLabel, and FillBlank uses the first. Any other ProblemType
        /// leaves HLabel and NLabel as the last call set them. BLabel is set for every type.
        /// </summary>
        private void SetLegendLabel(SumData sumary)
        {
            switch (sumary.ProblemType)
            {
                case "MultipleChoice":
                case "MultipleChoiceMA":
                    if (sumary.ShowAnswer)
                    {
                        HLabel = RainData.Properties.Resources.collegend;
                    }
                    else
                    {
                        HLabel = "";
                    }
                    NLabel = RainData.Properties.Resources.collegend3;
                    break;
                case "Polling":
                case "AnonymousPolling":
                    HLabel = RainData.Properties.Resources.collegend3;
                    NLabel = "";
                    break;
                case "FillBlank":
                    HLabel = RainData.Properties.Resources.collegend;
                    NLabel = "";
                    break;
            }
            BLabel = RainData.Properties.Resources.collegend2;
        }
        /// <summary>
        /// Returns the rendered width and height of the text in Microsoft Yahei at the current
        /// ColFontSize, with normal style, weight and stretch.
        /// </summary>
        private System.Windows.Size GetLabelSize(string candidate)
        {
            System.Windows.Media.FormattedText formattedText = new System.Windows.Media.FormattedText(
                        candidate,
                        System.Globalization.CultureInfo.CurrentUICulture,
                        System.Windows.FlowDirection.LeftToRight,
                        new Typeface(new System.Windows.Media.FontFamily("Microsoft Yahei"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                        ColFontSize,
                        System.Windows.Media.Brushes.Black);
            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Picks a step so that ten steps reach at least max, using only 1, 2 or 5 times a power of
        /// ten. Examples: 37 gives 5 (10 × 5 = 50), 20 gives 2, 150 gives 20, 100 gives 10, 55
        /// gives 10.
        /// </summary>
        private int calcInterval(int max)
        {
            // Up to ten, a step of 1 is enough.
            if (max <= GRID_NUM)
            {
                return 1;
            }

            // multiple records whether max divides by ten at every step. It starts with max and is
            // then checked on each quotient while the loop removes digits.
            bool multiple = max%GRID_NUM == 0;
            int temp = max/GRID_NUM;
            int count = 1;
            int res = 1;
            // Shrinks temp to one digit and adds a power of ten to count for each digit removed.
            // For 150: temp 15 is not a multiple of ten, so multiple turns false, temp becomes 1
            // and count becomes 10.
            while (temp > 9)
            {
                if (multiple && temp % GRID_NUM != 0)
                {
                    multiple &= false;
                }
                temp /= GRID_NUM;
                count *= GRID_NUM;
            }
            // The leading digit picks the step. An exact 1, 2 or 5 keeps that step. Otherwise it
            // moves up to the next of 2, 5 or 10, and 3 or 4 always give 5.
            if (temp == 1)
            {
                res = multiple ? 1 : 2;
            }
            else if (temp == 2)
            {
                res = multiple ? 2 : 5;
            }
            else if (temp < 5)
            {
                res = 5;
            }
            else if (temp == 5)
            {
                res = multiple ? 5 : GRID_NUM;
            }
            else
            {
                res = GRID_NUM;
            }

            // Scales the step back up. For 150 that is 2 × 10 = 20.
            return (res*count);
        }

        /// <summary>
        /// A positive total gives a tenth of it, so 25 participants give 2.5. Zero or less gives
        /// -1, which tells VerticleShow to use calcInterval.
        /// </summary>
        private double calInterval(int total, bool showTotal = false)
        {
            if (total > 0)
            {
                return total/10.0;
            }

            return -1;
        }

        /// <summary>
        /// The tip is hidden before the event bubbles, so handlers run with tippanel already
        /// hidden.
        /// </summary>
        private void Scale_Click(object sender, RoutedEventArgs e)
        {
            TipVisible = false;

            ColumnControlRoutedEventArgs newEventArgs =
                new ColumnControlRoutedEventArgs(ScaleEnlargeRoutedEvent, this);
            this.RaiseEvent(newEventArgs);

        }

        /// <summary>
        /// Raises CloseWin and changes nothing itself, so whatever closes the view must handle the
        /// event above this control.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            ColumnControlRoutedEventArgs newEventArgs =
                new ColumnControlRoutedEventArgs(CloseWinRoutedEvent, this);
            this.RaiseEvent(newEventArgs);
        }

        #endregion


    }


}
