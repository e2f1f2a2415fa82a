/*
 * Modal dialog that shows a quote-request model and reports whether the user confirmed it. Show
 * assigns the model as DataContext, blocks in ShowDialog, and returns true only when the OK path
 * set DialogResult to true. OK turns on the model's validation and refuses to close while any
 * child control has a validation error, moving focus to the first such control instead.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application.StrataSync;
using System.Windows.Controls;
using System.Windows.Interop;

namespace EVTARA.FIT.FiberChek.UI.StrataSync
{
	public partial class QuoteRequestDialog : CustomWindow, IQuoteRequestView
	{
		#region Constructors (2) 

		public QuoteRequestDialog()
		{
			InitializeComponent();
			Resources["watermarkText"] = "(required)".Localize();
		}

		/// <summary>
		/// Unity resolves through this constructor, so a resolved dialog is owned by the shell
		/// window.
		/// </summary>
		[InjectionConstructor]
		public QuoteRequestDialog(ShellWindow window)
			: this()
		{
			this.Owner = window;
		}

		#endregion Constructors 

		#region Properties (1) 

		public IQuoteRequestModel Model
		{
			get { return this.DataContext as IQuoteRequestModel; }
			set { this.DataContext = value; }
		}

		#endregion Properties 

		#region Event Handlers (2) 

		private void okayBtn_Click(object sender, RoutedEventArgs e)
		{
			if (Model != null)
			{
				Model.ShouldValidate = true;
			}
			// Runs after ShouldValidate is set, so the error state reflects the now-enabled
			// validation.
			var elementInError = this.VisualChildren().OfType<Control>().FirstOrDefault(c => Validation.GetHasError(c));
			if (elementInError != null)
			{
				Dispatcher.BeginInvoke(new Action(() => elementInError.Focus()), System.Windows.Threading.DispatcherPriority.Background);
				return;
			}
			// DialogResult may only be set on a window opened with ShowDialog, so it is set only
			// while the thread is modal.
			if (ComponentDispatcher.IsThreadModal)
			{
				DialogResult = true;
			}
			Close();
		}

		private void cancelBtn_Click(object sender, RoutedEventArgs e)
		{
			if (ComponentDispatcher.IsThreadModal)
			{
				DialogResult = false;
			}
			Close();
		}

		#endregion Event Handlers 

		#region Methods (1) 

		// Public Methods (1) 

		public bool Show(IQuoteRequestModel model)
		{
			Model = model;
			var res = ShowDialog();
			// Null and false both give false; only an explicit true returns true.
			return (res.GetValueOrDefault() && res.HasValue) ? true : false;
		}

		#endregion Methods 
	}
}
