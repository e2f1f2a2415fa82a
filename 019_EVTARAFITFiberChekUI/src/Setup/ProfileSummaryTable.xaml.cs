/*
 * User control whose only code-behind state is the HideAdvancedCriteria dependency property, false
 * by default, for its XAML to bind to; the constructor just loads the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	/// <summary>
	/// Interaction logic for ProfileSummaryTable.xaml
	/// </summary>
	public partial class ProfileSummaryTable : UserControl
	{
		public ProfileSummaryTable()
		{
			InitializeComponent();
		}

		public static readonly DependencyProperty HideAdvancedCriteriaProperty =
			DependencyProperty.Register("HideAdvancedCriteria", typeof(bool), typeof(ProfileSummaryTable),
			new FrameworkPropertyMetadata(false));

		public bool HideAdvancedCriteria
		{
			get { return (bool)GetValue(HideAdvancedCriteriaProperty); }
			set { SetValue(HideAdvancedCriteriaProperty, value); }
		}
	}
}
