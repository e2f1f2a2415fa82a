/*
 * Shows or hides the scratch-view area and its button. They are visible when the bound inspection
 * document has a scratch-view image or the reporting settings enable scratch view. The document
 * arrives through DataContext, and each change of it or of the EnableScratchView setting
 * recomputes the visibility. On load, the control binds a helper element's IsEnabled to
 * IsTopBarCondensed on the nearest DeviceModuleView ancestor. It also detaches from the settings
 * when its window closes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.NEW.Settings;
using System.ComponentModel;
using Microsoft.Practices.Unity;
using Window = System.Windows.Window;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
	public partial class InspectedImageControls : UserControl
	{
		private IReporting _reportSettings;
		private IInspectionDocumentModel _currentDocument;

		[InjectionConstructor]
		public InspectedImageControls(IReporting reportingSettings)
			: this()
		{
			_reportSettings = reportingSettings;
			_reportSettings.PropertyChanged += settings_PropertyChanged;

			// CurrentDocument writes DataContext back with the same value, and its inequality
			// check ends that round trip instead of looping.
			this.DataContextChanged += (o, e) => CurrentDocument = e.NewValue as IInspectionDocumentModel;
		}

		public InspectedImageControls()
		{
			InitializeComponent();
			this.Loaded += this_Loaded;
		}

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			var parent = Window.GetWindow(this);
			if (parent != null)
			{
				// The settings object can outlive this control, so the handler is removed when the
				// hosting window closes rather than when the control unloads.
				parent.Closed += (o, a) =>
				{
					if (_reportSettings != null)
					{
						_reportSettings.PropertyChanged -= settings_PropertyChanged;
					}
				};
			}

			// Runs again on load because the template parts are in place by then, whatever state
			// the constructor saw.
			UpdateShowScratchView();

			var b = new Binding();
			b.Path = new PropertyPath("IsTopBarCondensed");
			b.Source = this.VisualAncestors().OfType<DeviceModuleView>().FirstOrDefault();
			BindingOperations.SetBinding(bindingHelper, UserControl.IsEnabledProperty, b);
		}

		private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "EnableScratchView" && _reportSettings != null) UpdateShowScratchView();
		}

		public IInspectionDocumentModel CurrentDocument
		{
			get { return _currentDocument; }
			set
			{
				if (_currentDocument != value)
				{
					_currentDocument = value;
					DataContext = value;

					UpdateShowScratchView();
				}
			}
		}

		private void UpdateShowScratchView()
		{
			var hasSV = false;
			if (_currentDocument != null)
			{
				hasSV = _currentDocument.HasScratchViewImage;
			}

			var enableSV = false;
			if (_reportSettings != null)
			{
				enableSV = _reportSettings.EnableScratchView;
			}

			// Hidden only when both sources are false; for example, no scratch image but
			// EnableScratchView true still shows the grid and button.
			var hide = !(hasSV || enableSV);
			_scratchViewGrid.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
			_scratchViewBtn.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}
