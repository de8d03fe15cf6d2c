using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Rain
{
    /// <summary>
    /// Shared by the pages of the overlay window: the window size (WidthScale, HeightScale), the
    /// slide show view area (PPT*, screen coordinates) and the bars shown over the curtain.
    /// </summary>
    public class ContainerVM : INotifyPropertyChanged
    {
        private double widthScale = 1366d, heightScale = 768d, pptWidth, pptHeight, pptLeft, pptTop, pptRight, pptBottom;
        private bool noticeBarVisible, navigateBtnVisible;

        public double WidthScale { get { return widthScale; } set { Set(ref widthScale, value); } }
        public double HeightScale { get { return heightScale; } set { Set(ref heightScale, value); } }
        public double PPTWidth { get { return pptWidth; } set { Set(ref pptWidth, value); } }
        public double PPTHeight { get { return pptHeight; } set { Set(ref pptHeight, value); } }
        public double PPTLeft { get { return pptLeft; } set { Set(ref pptLeft, value); } }
        public double PPTTop { get { return pptTop; } set { Set(ref pptTop, value); } }
        public double PPTRight { get { return pptRight; } set { Set(ref pptRight, value); } }
        public double PPTBottom { get { return pptBottom; } set { Set(ref pptBottom, value); } }
        public bool NoticeBarVisible { get { return noticeBarVisible; } set { Set(ref noticeBarVisible, value); } }
        public bool NavigateBtnVisible { get { return navigateBtnVisible; } set { Set(ref navigateBtnVisible, value); } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
