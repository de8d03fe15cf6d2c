using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Rain
{
    /// <summary>
    /// The lesson's QR code as the pad shows it. QRCodeImage stays null until the image at
    /// QRCodeURL has been downloaded.
    /// </summary>
    public class QRcodeVM : INotifyPropertyChanged
    {
        private string qrCodeURL, inviteCode, qrCodeText;
        private ImageSource qrCodeImage;

        public string QRCodeURL { get { return qrCodeURL; } set { Set(ref qrCodeURL, value); } }
        public string InviteCode { get { return inviteCode; } set { Set(ref inviteCode, value); } }
        public string QRCodeText { get { return qrCodeText; } set { Set(ref qrCodeText, value); } }
        public ImageSource QRCodeImage { get { return qrCodeImage; } set { Set(ref qrCodeImage, value); } }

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
