/*
 * Code-behind for a job-information setup page. When the DataContext is a JobInfoSetup, the page
 * listens to its ValidationFailed event. Each failure then shows a warning box, and a failure on
 * either custom user field name moves focus to the matching text box. The custom field add and
 * remove buttons call into the UserInfoSetup held in DataContext. The job ID combo box is refilled
 * from that object's available job IDs whenever the combo box's own DataContext changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.Setup;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public partial class JobInfoPage : UserControl
    {
        public JobInfoPage()
        {
            InitializeComponent();

            DataContextChanged += this_DataContextChanged;
        }

        /// <summary>
        /// The old model is unhooked before the new one is hooked, so a replaced model no longer
        /// calls into this page and a model set again is not subscribed twice.
        /// </summary>
        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            JobInfoSetup model = e.OldValue as JobInfoSetup;
            if (model != null)
            {
                model.ValidationFailed -= model_ValidationFailed;
            }

            model = e.NewValue as JobInfoSetup;
            if (model != null)
            {
                model.ValidationFailed += model_ValidationFailed;
            }
        }

        /// <summary>
        /// One warning box is shown per failed item, in list order; only the two custom field name
        /// properties also move focus.
        /// </summary>
        private void model_ValidationFailed(object sender, ValidationFailedEventArgs e)
        {
            foreach (ValidationFailedItem item in e.FailedItems)
            {
                ((IMessageBoxService)System.Windows.Application.Current).Show(item.ErrorMessage, "", MessageBoxResponse.OK, MessageBoxType.Warning);
                if (item.PropertyName == "CustomUserField1.Name")
                {
                    // Focus is queued at Background priority rather than set at once, so it runs
                    // after the message box call returns and after dispatcher work of higher
                    // priority.
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            custUserField1Name.Focus();
                            custUserField1Name.SelectAll();
                        }),
                        System.Windows.Threading.DispatcherPriority.Background);
                }
                else if (item.PropertyName == "CustomUserField2.Name")
                {
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            custUserField2Name.Focus();
                            custUserField2Name.SelectAll();
                        }),
                        System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        /// <summary>
        /// The getter returns null when DataContext is null and throws InvalidCastException when it
        /// holds another type.
        /// </summary>
        public UserInfoSetup UserInfoManager
        {
            get { return (UserInfoSetup)DataContext; }
            set { DataContext = value; }
        }

        private void addCustomFieldBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == addCustFieldBtn1 || sender == addCustFieldBtn2)
            {
                UserInfoManager.AddCustomUserField();
            }
        }

        /// <summary>
        /// remCustFieldBtn1 removes the field at index 0 and remCustFieldBtn2 removes the one at
        /// index 1.
        /// </summary>
        private void removeCustomFieldBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == remCustFieldBtn2)
            {
                UserInfoManager.RemoveCustomUserField(1);
            }
            else if (sender == remCustFieldBtn1)
            {
                UserInfoManager.RemoveCustomUserField(0);
            }
        }

        /// <summary>
        /// The "is" test already rules out null. The job IDs are read through UserInfoManager, that
        /// is the page's DataContext, not from e.NewValue.
        /// </summary>
        private void BTjobIDCmbBx_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(e.NewValue is UserInfoSetup && e.NewValue != null)
            {
                // The list is cleared first so repeated context changes do not duplicate entries.
                BTjobIDCmbBx.Items.Clear();
                foreach(string jobId in UserInfoManager.UserInfo.AvailableJobIDs)
                {
                    BTjobIDCmbBx.Items.Add(jobId);
                }
            }
        }

        /// <summary>
        /// Both combo boxes open their drop-down as soon as they receive focus.
        /// </summary>
        private void BTjobIDCmbBx_GotFocus(object sender, RoutedEventArgs e)
        {
            BTjobIDCmbBx.IsDropDownOpen = true;
        }
        private void BTLocationCmbBx_GotFocus(object sender, RoutedEventArgs e)
        {
            BTLocationCmbBx.IsDropDownOpen = true;
        }

    }
}
