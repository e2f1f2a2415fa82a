/*
 * Code-behind for a language setup view that registers each new instance with ReferenceCounter
 * before building its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Utils;
using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public partial class LanguageSetupView : UserControl
    {
        public LanguageSetupView()
        {
            ReferenceCounter.AddReference(this);
            InitializeComponent();
        }
    }
}
