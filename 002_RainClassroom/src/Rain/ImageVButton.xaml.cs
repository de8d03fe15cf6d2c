/*
 * Code-behind for a picture-and-text button control: it exposes dependency properties for its XAML
 * to bind, re-raises the inner click as its own Click event with itself as sender, and fades to
 * half opacity when Disable is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rain
{
    /// <summary>
    /// A button of the magic box: a picture above its text.
    /// </summary>
    public partial class ImageVButton : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ImageVButton));
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageVButton));
        /// <summary>
        /// A NaN height leaves the image to size itself; FontColor defaults to white, and
        /// UnreadDotMargin, registered with no metadata, starts as a zero Thickness.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageVButton), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty FontColorProperty = DependencyProperty.Register("FontColor", typeof(Brush), typeof(ImageVButton), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty UnreadDotMarginProperty = DependencyProperty.Register("UnreadDotMargin", typeof(Thickness), typeof(ImageVButton));

        public event RoutedEventHandler Click;

        public ImageVButton()
        {
            InitializeComponent();
        }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public ImageSource Image { get { return (ImageSource)GetValue(ImageProperty); } set { SetValue(ImageProperty, value); } }
        public double ImageHeight { get { return (double)GetValue(ImageHeightProperty); } set { SetValue(ImageHeightProperty, value); } }
        public Brush FontColor { get { return (Brush)GetValue(FontColorProperty); } set { SetValue(FontColorProperty, value); } }
        public Thickness UnreadDotMargin { get { return (Thickness)GetValue(UnreadDotMarginProperty); } set { SetValue(UnreadDotMarginProperty, value); } }

        /// <summary>
        /// A plain field, not a dependency property, so Disable cannot be bound or styled; only the
        /// setter below changes it.
        /// </summary>
        private bool disable;

        /// <summary>
        /// A disabled button is greyed but still clicked: its handler checks Disable.
        /// </summary>
        public bool Disable
        {
            get { return disable; }
            set
            {
                disable = value;
                Opacity = value ? 0.5 : 1;
            }
        }

        /// <summary>
        /// Passes this control as sender with the original args; the null-conditional call skips it
        /// when nothing is subscribed, and it fires even while Disable is true.
        /// </summary>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }
    }
}
