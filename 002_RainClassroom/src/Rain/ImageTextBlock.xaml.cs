/*
 * Code-behind for a user control that exposes four dependency properties, Text, Text2, Image and
 * LineVisibility, for its XAML to bind; it holds no logic beyond the wrappers that read and write
 * them through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rain
{
    /// <summary>
    /// A student card: avatar, name and number, with an optional line under it.
    /// </summary>
    public partial class ImageTextBlock : UserControl
    {
        /// <summary>
        /// None of these registrations pass metadata, so each property starts at its type's
        /// default: null for the strings and Image, and Visibility.Visible, the enum's zero value,
        /// for LineVisibility.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ImageTextBlock));
        public static readonly DependencyProperty Text2Property = DependencyProperty.Register("Text2", typeof(string), typeof(ImageTextBlock));
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageTextBlock));
        public static readonly DependencyProperty LineVisibilityProperty = DependencyProperty.Register("LineVisibility", typeof(Visibility), typeof(ImageTextBlock));

        public ImageTextBlock()
        {
            InitializeComponent();
        }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public string Text2 { get { return (string)GetValue(Text2Property); } set { SetValue(Text2Property, value); } }
        public ImageSource Image { get { return (ImageSource)GetValue(ImageProperty); } set { SetValue(ImageProperty, value); } }
        public Visibility LineVisibility { get { return (Visibility)GetValue(LineVisibilityProperty); } set { SetValue(LineVisibilityProperty, value); } }
    }
}
