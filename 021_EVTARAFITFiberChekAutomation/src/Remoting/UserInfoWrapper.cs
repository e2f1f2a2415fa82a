/*
 * Wraps remote user and job details, and the fiber naming values within them, for local callers.
 * UserInfoWrapper forwards each text field and the custom-field calls to the remote, calling
 * AutomationUtils.APICall before every write; reads carry no such call. Its FiberID is a
 * FiberIDWrapper built once in the constructor, returned on every read and disposed together with
 * the parent. Neither class supports property-change notification: both PropertyChanged accessors
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    /// <summary>
    /// A client-side wrapper for a remote IUserInfo instance
    /// </summary>
    internal class UserInfoWrapper : Wrapper<IUserInfo>, IUserInfo
    {
        /// <summary>
        /// Created in the constructor from the remote's FiberID and never replaced, so FiberID
        /// always returns this instance.
        /// </summary>
        private FiberIDWrapper _fiberID = null;

        public UserInfoWrapper(IUserInfo remote) : base(remote)
        {
            // Reads the remote FiberID during construction, so creating this wrapper makes a
            // remote call.
            _fiberID = new FiberIDWrapper(_remote.FiberID);
        }

        /// <summary>
        /// Disposes the child wrapper first and swallows a RemotingException from it, then always
        /// reaches base.Dispose.
        /// </summary>
        public override void  Dispose()
        {
            try
            {
                _fiberID.Dispose();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                // ignore remoting errors disposing the underlying remote;
                // it was probably already disposed. No big deal.
            }
            base.Dispose();
        }

 
        #region IUserInfo Members

        public string Company
        {
            get
            {
                return _remote.Company;
            }
            set
            {
                // String setters pass no argument to APICall; the value goes only to the remote.
                AutomationUtils.APICall();
                _remote.Company = value;
            }
        }

        public string Address
        {
            get
            {
                return _remote.Address;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.Address = value;
            }
        }

        public string CompanyLogo
        {
            get
            {
                return _remote.CompanyLogo;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.CompanyLogo = value;
            }
        }

        public string Customer
        {
            get
            {
                return _remote.Customer;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.Customer = value;
            }
        }

        public string Location
        {
            get
            {
                return _remote.Location;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.Location = value;
            }
        }

        public string Operator
        {
            get
            {
                return _remote.Operator;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.Operator = value;
            }
        }

        public string OperatorID
        {
            get
            {
                return _remote.OperatorID;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.OperatorID = value;
            }
        }

        public string JobID
        {
            get
            {
                return _remote.JobID;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.JobID = value;
            }
        }

        public string CableID
        {
            get
            {
                return _remote.CableID;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.CableID = value;
            }
        }

        public string ConnectorID
        {
            get
            {
                return _remote.ConnectorID;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.ConnectorID = value;
            }
        }

        public string JobComments
        {
            get
            {
                return _remote.JobComments;
            }
            set
            {
                AutomationUtils.APICall();
                _remote.JobComments = value;
            }
        }

        /// <summary>
        /// Returns the cached child wrapper with no remote call.
        /// </summary>
        public IFiberID FiberID
        {
            get 
            {
                return _fiberID;
            }
        }

        /// <summary>
        /// Custom-field reads forward directly, without an AutomationUtils call.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetCustomFieldNames()
        {
            return _remote.GetCustomFieldNames();
        }

        public string GetCustomFieldValue(string fieldName)
        {
            return _remote.GetCustomFieldValue(fieldName);
        }

        public void SetCustomFieldValue(string fieldName, string fieldValue)
        {
            // Only the field name is given to APICall; the value is passed only to the remote.
            AutomationUtils.APICall(fieldName);
            _remote.SetCustomFieldValue(fieldName, fieldValue);
        }

        public void AddCustomField(string fieldName, string fieldValue)
        {
            // Adding, like setting and removing, reports the field name to APICall before
            // forwarding.
            AutomationUtils.APICall(fieldName);
            _remote.AddCustomField(fieldName, fieldValue);
        }

        public void RemoveCustomField(string fieldName)
        {
            AutomationUtils.APICall(fieldName);
            _remote.RemoveCustomField(fieldName);
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Subscribing or unsubscribing throws NotSupportedException, so change notifications are
        /// not available through this wrapper.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                    throw new System.NotSupportedException("This member is not supported in a remote automation context.");
            }
            remove
            {
                throw new System.NotSupportedException("This member is not supported in a remote automation context.");
            }
        }

        #endregion
    }

    /// <summary>
    /// A client-side wrapper for a remote IFiberID instance
    /// </summary>
    internal class FiberIDWrapper : Wrapper<IFiberID>, IFiberID
    {
        /// <summary>
        /// Makes no remote call of its own.
        /// </summary>
        public FiberIDWrapper(IFiberID remote) : base(remote)
        {
        }

        #region IFiberID Members

        public string Name
        {
            get
            {
                return _remote.Name;
            }
            set
            {
                // Unlike UserInfoWrapper's string setters, these pass the new value to APICall.
                AutomationUtils.APICall(value);
                _remote.Name = value;
            }
        }

        public int Index
        {
            get
            {
                return _remote.Index;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.Index = value;
            }
        }

        public int Increment
        {
            get
            {
                return _remote.Increment;
            }
            set
            {
                AutomationUtils.APICall(value);
                _remote.Increment = value;
            }
        }

        #endregion
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Throws in the same way as UserInfoWrapper's PropertyChanged.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                    throw new System.NotSupportedException("This member is not supported in a remote automation context.");
            }
            remove
            {
                throw new System.NotSupportedException("This member is not supported in a remote automation context.");
            }
        }

        #endregion
    }
}
