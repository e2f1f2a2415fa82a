/*
 * A minimal workflow for an opened document. It always reports being in home state and loaded, and
 * its GoToHomeState and Load do nothing. Only IsActive is stored, as an observable property that
 * raises PropertyChanged, while IsSelected is derived from the workflow manager.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Inspection;


namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    public class OpenedDocumentWorkflow : IInspectionWorkflow
    {
        private ObservableProperty<bool> _isActiveProp;
        private IMPCSelector _mpcSelector;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public OpenedDocumentWorkflow()
        {
            // Sends IsActive change notifications through NotifyPropertyChanged under the name
            // "IsActive".
            _isActiveProp = new ObservableProperty<bool>(this,  "IsActive", NotifyPropertyChanged);
        }

        #region IInspectionWorkflow Members

        public IInspectionDocumentModel Document
        {
            get;
            set;
        }

        public IMPCSelector MPCSelector
        {
            get { return _mpcSelector; }
        }

        public bool IsInHomeState
        {
            get { return true; }
        }

        public event EventHandler EnteredHomeState;

        public void GoToHomeState()
        {
        }

        public bool IsActive
        {
            get { return _isActiveProp.Value; }
            set { _isActiveProp.Value = value; }
        }

        public bool IsSelected
        {
            // True only when a manager is assigned and its selected workflow is this instance,
            // compared by reference; with no manager it is false.
            get { return WorkflowManager != null && object.ReferenceEquals(WorkflowManager.SelectedWorkflow, this); }
        }

        public IInspectionWorkflowManager WorkflowManager
        {
            get;
            // Can be set only from within the assembly; the explicit IWorkflow member returns this
            // same manager.
            internal set;
        }

        IWorkflowManager IWorkflow.WorkflowManager
        {
            get { return WorkflowManager; }
        }

        #endregion IInspectionWorkflow Members
        #region ILoadable Members

        public bool IsLoaded
        {
            get { return true; }
        }

        public bool IsLoading
        {
            get { return false; }
        }

        public void Load()
        {
            // not applicable
        }

        #endregion ILoadable Members
    }
}
