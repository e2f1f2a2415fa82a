using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    /// <summary>
    /// Interaction logic for CompanyInfoPage.xaml
    /// </summary>
    public partial class CompanyInfoPage : UserControl
    {
        private IMessageBoxService _msgBoxSvc;

        /// <summary>
        /// The parameterless constructor lets XAML create the page. With no message box service,
        /// image errors are then silently ignored.
        /// </summary>
        public CompanyInfoPage()
            : this(null) {
        }
        [InjectionConstructor]
        public CompanyInfoPage(IMessageBoxService msgBoxSvc) {
            InitializeComponent();
            _msgBoxSvc = msgBoxSvc;
        }

        /// <summary>
        /// The getter casts the DataContext directly, so it throws if the context is set to some
        /// other type.
        /// </summary>
        public CompanyInfoSetup UserInfoManager {
            get {
                return (CompanyInfoSetup)this.DataContext;
            }
            set {
                this.DataContext = value;
            }
        }
        /// <summary>
        /// allow the user to get and set a logo image.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chooseFileBtn_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Images(*.jpg,*.jpeg,*.bmp,*.png,*.gif)" + "|*.png;*.bmp;*.jpg;*.jpeg;*.gif" + "|All Files(*.*)|*.*";
            ofd.InitialDirectory = Folders.MyDocuments;
            bool? result = ofd.ShowDialog();
            // Both the dialog result and the chosen path are logged, including when the dialog is
            // cancelled.
            FTreeNode.Logger.Info("OpenFileDialog: Result={0}, Path=\"{1}\"", result, ofd.FileName);
            if (result == true) {
                try {
                    // Running the file through the converter first means an unsupported image
                    // throws here, before the path is stored in the logo field.
                    new ImageSourceBuilder().Convert(ofd.FileName, null, null, null); // test for exception, cheap
                    ((UserInfoSetup)UserInfoManager).UserInfo.CompanyLogoField.Value = ofd.FileName;
                } catch (NotSupportedException) {
                    // Without the service, a failed image is dropped with no message, and the logo
                    // field keeps its old value.
                    if (_msgBoxSvc != null) {
                        string errorMessage = "OpenImageError".Localize();
                        _msgBoxSvc.Show(errorMessage, MessageBoxResponse.Ok, MessageBoxType.Exclamation);
                    }
                }
            }
        }

        /// <summary>
        /// Setting the field to empty makes ImageSourceBuilder return null, which clears the
        /// displayed image.
        /// </summary>
        private void removeBtn_Click(object sender, RoutedEventArgs e) {
            ((UserInfoSetup)UserInfoManager).UserInfo.CompanyLogoField.Value = "";
        }
    }

    #region ImageConverter
    /// <summary>
    /// This converter creates the image used for the company logo.
    /// </summary>
    [ValueConversion(typeof(string), typeof(ImageSource))]
    internal class ImageSourceBuilder : IValueConverter {
        /// <summary>
        /// A value of null or empty returns a null bitmapimage (works for clear of image)
        /// The value could represent a Uri pointing to the image,
        /// or a base-64 encoded byte string of the image.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            string str = value as string;
            if (string.IsNullOrEmpty(str)) {
                return null;
            }
            Uri uri = null;
            Stream stream = null; // base-64 byte stream
            BitmapImage image = null;

            // Try to convert value to a base-64 byte stream first.
            try {
                // Base-64 is tried first. A file path or URI string that happens to be valid
                // base-64 would therefore be read as image bytes.
                stream = new MemoryStream(System.Convert.FromBase64String(str));
            } catch (FormatException) {
            }
            if (stream == null) {
                try {
                    // RelativeOrAbsolute accepts most strings, so almost anything that is not
                    // base-64 ends up as a URI here.
                    uri = new Uri(str, UriKind.RelativeOrAbsolute);
                } catch (UriFormatException) {
                }
            }

            if (uri != null) {
                // Construct uri.
                image = new BitmapImage();
                image.BeginInit();
                // Decoding at 50 pixels high matches the Image height in the XAML and keeps large
                // logos from being decoded at full size.
                image.DecodePixelHeight = 50;
                image.UriSource = uri;
                image.EndInit();
            } else if (stream != null) {
                // Construct stream.
                image = new BitmapImage();
                image.BeginInit();
                image.DecodePixelHeight = 50;
                image.StreamSource = stream;
                image.EndInit();
            }

            // The result is null only when the string is neither valid base-64 nor a URI.
            return image; // could be null
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
    #endregion
}
