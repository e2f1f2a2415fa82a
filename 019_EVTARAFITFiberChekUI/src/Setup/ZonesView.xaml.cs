/*
 * Drives the zone rings setup view, where the rings can be scaled and nudged over an optional
 * background. Setting the container resolves the microscope selector and must happen before any
 * background change, because every background path uses it. The private BackgroundImage property
 * switches between none, live video and a still image. The live and still modes stop the ring
 * overlay's auto sizing and hide its cladding disk, and the none mode restores both. For live
 * video, the ring scale and the view aspect ratio come from the selected microscope.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.Native;
using EVTARA.FIT.Devices;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.UI.FiberView;
using EVTARA.FIT.SmartClassFiber;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.UI.Setup {
	public partial class ZonesView : UserControl, IDisposable {

		#region Ctor & Init {{{

		public ZonesView() {
			InitializeComponent();
		}

		/// <summary>
		/// The parameterless constructor leaves the container and selector null, so this overload
		/// or the Container setter is needed before the live microscope item is used.
		/// </summary>
		public ZonesView(IUnityContainer container) : this() {
			Container = container;
		}
        #endregion
        #region Zones {{{
        internal ZoneRingsOverlay ZoneRings
        {
            get { return _zoneRings; }
        }
        #endregion

        #region Public Properties {{{

        public IUnityContainer Container {
			set { 
				_container = value; 
				_mpcSelector = _container.Resolve<IMPCSelector>();
				var mic = _mpcSelector.SelectedMicroscope;
				// The menu is only ever made visible here, and only when a NewMX microscope is
				// selected at the time the container is set.
				if (mic != null && mic.DeviceType == SCFDeviceType.NewMX) {
					_menu.Visibility = Visibility.Visible;				
				}
			}
		}
		#endregion


		#region IDisposable Members

		public void Dispose() {
			_liveMicView.VideoSource = null;
			_staticImageView.Source = null;
		}

		#endregion


		#region Event Handlers {{{

		private void incBtn_Click(object sender, RoutedEventArgs e) {
			_zoneRings.IncScaleFactor();

		}

		private void decBtn_Click(object sender, RoutedEventArgs e) {
			_zoneRings.DecScaleFactor();
		}

		private void upBtn_Click(object sender, RoutedEventArgs e) {
			_zoneRings.NudgeUp();
		}

		private void downBtn_Click(object sender, RoutedEventArgs e) {
			_zoneRings.NudgeDown();
		}

		private void leftBtn_Click(object sender, RoutedEventArgs e) {
			_zoneRings.NudgeLeft();
		}

		private void rightBtn_Click(object sender, RoutedEventArgs e) {
			_zoneRings.NudgeRight();
		}

		private void liveMicMI_Checked(object sender, RoutedEventArgs e) {
			BackgroundImage = BackgroundImageMode.LiveMicroscope;
		}

		private void liveMicMI_Unchecked(object sender, RoutedEventArgs e) {
			BackgroundImage = BackgroundImageMode.None;
		}

		#endregion


		#region Private Methods {{{

		private enum BackgroundImageMode { None, LiveMicroscope, StaticImage }

		private BackgroundImageMode BackgroundImage {
			get { return _backgroundImage; }
			set { 
				// Acts only on a real change, so checking the item while it is already in live
				// mode does not restart the video.
				if (_backgroundImage != value) {
					_backgroundImage = value;
					switch (_backgroundImage) {
					case BackgroundImageMode.None:
						HideBgImage();
						break;
					case BackgroundImageMode.LiveMicroscope:
						ShowLiveMic();
						break;
					case BackgroundImageMode.StaticImage:
						ShowStaticImage();
						break;
					default: break;
					}
				}
			}
		}

		private void ShowLiveMic() {			
			_liveMicView.VideoSource = _container.Resolve<IVideoSource>();
			var mic = _mpcSelector.SelectedMicroscope;
			// With no microscope selected, the video source is still attached, but the scale
			// factor and aspect ratio keep their previous values.
			if (mic != null) 
            {
				mic.StartVideo();
				_zoneRings.ScaleFactor = EstimateScaleFactor(mic);
				_zonesViewBorder.AspectRatio = GetAspectRatio(mic);
			}

			_staticImageView.Visibility = Visibility.Collapsed;
			_liveMicView.Visibility = Visibility.Visible;
			_imageControls.Visibility = Visibility.Visible;
			_zoneRings.AutoSize = false;
			_zoneRings.ShowCladdingDisk = false;
		}

		/// <summary>
		/// Calibrated devices use twice the calibrated microns per pixel; for example, 0.5 becomes
		/// 1.0, and with 640 per cm the result is 1/(1.0*640) = 0.0015625. Uncalibrated
		/// FiberChekProSn devices use 6 for NewMX and 0.5 otherwise, and any other uncalibrated
		/// device keeps 1.0. Micro125xR5600 then halves the value, and the R5600 family uses 480
		/// instead of 640, so an uncalibrated R5600 at Micro125xR5600 gives 1/(0.5*480) ≈ 0.00417.
		/// </summary>
		private static double EstimateScaleFactor(IMicroscope mic) {
			double micronsPerPixel = 1.0;
			if (mic.Calibration != null) {
				micronsPerPixel = 2 * mic.Calibration.MicronsPerPixel;
			}
			else if (mic.DeviceFamily == DeviceFamily.FiberChekProSn) {
				if (mic.DeviceType == SCFDeviceType.NewMX) {
					micronsPerPixel = 6;
				}
				else {
					micronsPerPixel = 0.5;
				}
			}
			if (mic.Magnification == MagnificationType.Micro125xR5600) {
				micronsPerPixel = micronsPerPixel / 2;
			}
			double pixelsPerCm = 640;
			if (mic.DeviceFamily == DeviceFamily.R5600) {
				pixelsPerCm = 480;
			}
			return 1.0 / (micronsPerPixel * pixelsPerCm);
		}

		/// <summary>
		/// Should figure out how to get this from canvas, but this works for the FibeChek
		/// 
		/// </summary>
		/// <returns></returns>
		private static double GetAspectRatio(IMicroscope mic) {
			// The R5600 family gets a portrait 3:4 ratio; every other device gets 4:3.
			if (mic.DeviceFamily == DeviceFamily.R5600) {
				return 3.0 / 4.0;
			}
			//ulses for now defaults to 4:3
			return 4.0/3.0;
		}

		/// <summary>
		/// Returns false when the user cancels, leaving the current image. Otherwise the whole file
		/// is read into memory and decoded, so an unreadable or undecodable file throws from here.
		/// </summary>
		private bool ChooseStaticImage() {
			var dialogService = _container.Resolve<IFileDialogService>();
			string filepath =
				dialogService.GetOpenFilePath(new FileDialogParams {
					Filter =
						"Portable Network Graphic Files (*.png)|*.png|JPEG Files (*.jpg)|*.jpg|Bitmap Files (*.bmp)|*.bmp"
				}
			);
			if (filepath != null) {
				_staticImageView.Source = ToBitmapSource(File.ReadAllBytes(filepath));
				return true;
			}
			return false;
		}

		private void ShowStaticImage() {
			_liveMicView.VideoSource = null;
			var mic = _mpcSelector.SelectedMicroscope;
			if (mic != null) {
				mic.StopVideo();
			}
			_staticImageView.Visibility = Visibility.Visible;
			_liveMicView.Visibility = Visibility.Collapsed;
			_imageControls.Visibility = Visibility.Visible;
			_zoneRings.AutoSize = false;
			_zoneRings.ShowCladdingDisk = false;
		}

		private void HideBgImage() {
			_liveMicView.VideoSource = null;
			var mic = _mpcSelector.SelectedMicroscope;
			if (mic != null) {
				mic.StopVideo();
			}
			_staticImageView.Visibility = Visibility.Collapsed;
			_liveMicView.Visibility = Visibility.Collapsed;
			_imageControls.Visibility = Visibility.Collapsed;
			_zoneRings.AutoSize = true;
			_zoneRings.ShowCladdingDisk = true;
		}

		private static BitmapImage ToBitmapSource(byte[] imageData) {
			// Null or empty input gives a null image and not an exception.
			if ((imageData == null) || (imageData.Length == 0)) return null;
			var bitmap = new BitmapImage();
			using (var memStream = new MemoryStream(imageData)) {
				memStream.Position = 0;
				bitmap.BeginInit();
				bitmap.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
				// OnLoad decodes the whole image during EndInit, which lets the memory stream be
				// disposed right after. Freeze then makes the bitmap read-only and usable from any
				// thread.
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.UriSource = null;
				bitmap.StreamSource = memStream;
				bitmap.EndInit();
			}
			bitmap.Freeze();
			return bitmap;
		}

		#endregion

		private BackgroundImageMode _backgroundImage;

		private IUnityContainer _container;
		private IMPCSelector _mpcSelector;

	}

}
