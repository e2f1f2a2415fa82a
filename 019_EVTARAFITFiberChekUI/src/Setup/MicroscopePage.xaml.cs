/*
 * Code-behind for a microscope setup page whose MicroscopeSetup model is held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public partial class MicroscopePage : UserControl
    {
        public MicroscopePage(IUnityContainer container)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typed access to DataContext; the getter throws InvalidCastException if DataContext holds
        /// another type.
        /// </summary>
        public MicroscopeSetup MicSetupMgr
        {
            get
            {
                return (MicroscopeSetup)DataContext;
            }

            set
            {
                DataContext = value;
            }
        }
    }
}
