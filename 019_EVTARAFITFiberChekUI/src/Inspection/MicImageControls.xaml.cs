/*
 * Holds the controls for the live microscope view. Unity injects the controls model, and the
 * control keeps that model as its DataContext so the XAML can bind to it.
 */
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Applications.Utils;
using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for MicImageControls.xaml
    /// </summary>
    public partial class MicImageControls : UserControl
    {
        public MicImageControls()
        {
            ReferenceCounter.AddReference(this);
            InitializeComponent();
        }
        
        /// <summary>
        /// Model with the core LiveMicroscope logic.
        /// </summary>
        [Dependency]
        public ILiveMicroscopeControls LiveMicroscopeControls
        {
            get { return (ILiveMicroscopeControls)DataContext; }
            set { DataContext = value; }
        }
    }
}
