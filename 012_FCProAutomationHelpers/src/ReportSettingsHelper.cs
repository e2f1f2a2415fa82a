using System;
using System.Linq;

namespace FCPro.Automation.Helpers
{
    /// <summary>
    /// Edits the UserInfo of one configuration snapshot. Changes stay local until CommitUserInfo
    /// writes that snapshot back to the window.
    /// </summary>
    public class ReportSettingsHelper : HelperBase
    {
        private EVTARA.FIT.FiberChek.Automation.IWindow _win;
        private EVTARA.FIT.FiberChek.Automation.IUserInfo _userInfo;
        private EVTARA.FIT.FiberChek.Automation.IFCProConfiguration _fcproConfig;
        /// <summary>
        /// Set only when a value actually changed. CommitUserInfo uses it to skip a write that
        /// would change nothing.
        /// </summary>
        private bool _userInfoChanged;

        public ReportSettingsHelper(EVTARA.FIT.FiberChek.Automation.IWindow win)
        {
            _win = win;
        }

        //==================================================================================================
        #region IApiHelper Interface Methods/Properties
        //==================================================================================================

        /// <summary>
        /// Connects to the local instance of FiberChekPRO.
        /// </summary>
        /// <param name="win">The IWindow to use.</param>
        public void Connect(EVTARA.FIT.FiberChek.Automation.IWindow win)
        {
            // The snapshot from an earlier window is dropped with any pending edits, so the next
            // use reads this window's and a commit never writes another window's settings here.
            _win = win;
            _fcproConfig = null;
            _userInfo = null;
            _userInfoChanged = false;
        }

        /// <summary>
        /// Gets whether or not this helper is connected to an underlying instance of IApplication or IWindow.
        /// </summary>
        public override bool IsConnected
        {
            get { return (_win != null); }
        }

        /// <summary>
        /// Cleans up resources and disconnects from the local instance of FiberChekPRO.
        /// </summary>
        public override void Dispose()
        {
            // Pending edits that were not committed are dropped.
            _win = null;
            _fcproConfig = null;
            _userInfo = null;
            _userInfoChanged = false;
        }

        #endregion

        //==================================================================================================
        #region Properties
        //==================================================================================================

        //---------------------------------------------
        /// <summary> 
        /// Company name to include on the test report. 
        /// </summary> 
        //---------------------------------------------
        public string Company
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    // The first access takes a config snapshot. Later reads see that snapshot, not
                    // changes made in the application since then.
                    InitUserInfo();
                    return _userInfo.Company;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    // Assigning an equal value is a no-op, so it never marks the info as changed.
                    if ((_userInfo != null) && (_userInfo.Company != value))
                    {
                        _userInfo.Company = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary>
        /// Address of the company 
        /// </summary>
        //---------------------------------------------
        public string Address
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.Address;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.Address != value))
                    {
                        _userInfo.Address = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary> 
        /// Company logo to include on the test report. 
        /// </summary> 
        //---------------------------------------------
        public string CompanyLogo
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.CompanyLogo;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.CompanyLogo != value))
                    {
                        _userInfo.CompanyLogo = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary>
        /// Customer name 
        /// </summary>
        //---------------------------------------------
        public string Customer
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.Customer;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.Customer != value))
                    {
                        _userInfo.Customer = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary>
        /// Location of the fiber being tested 
        /// </summary>
        //---------------------------------------------
        public string Location
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.Location;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.Location != value))
                    {
                        _userInfo.Location = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary> 
        /// Name of the operator who will perform the inspection. 
        /// </summary> 
        //---------------------------------------------
        public string Operator
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.Operator;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.Operator != value))
                    {
                        _userInfo.Operator = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary>
        /// Unique identifier of the operator who will perform the inspection 
        /// </summary>
        //---------------------------------------------
        public string OperatorID
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.OperatorID;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.OperatorID != value))
                    {
                        _userInfo.OperatorID = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary> 
        /// Job ID 
        /// </summary> 
        //---------------------------------------------
        public string JobID
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.JobID;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.JobID != value))
                    {
                        _userInfo.JobID = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary> 
        /// Cable ID of the CPRI cable or patch 
        /// </summary> 
        //---------------------------------------------
        public string CableID
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.CableID;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.CableID != value))
                    {
                        _userInfo.CableID = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary> 
        /// Identifier of fiber connector 
        /// </summary> 
        //---------------------------------------------
        public string ConnectorID
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.ConnectorID;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.ConnectorID != value))
                    {
                        _userInfo.ConnectorID = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary> 
        /// Comments associated with the current job 
        /// </summary> 
        //---------------------------------------------
        public string JobComments
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.JobComments;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.JobComments != value))
                    {
                        _userInfo.JobComments = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary> 
        /// Name of the project in which the ID of the tested fiber will be determined (e.g. Fiber 1, Site 2B, Section 8C) 
        /// </summary> 
        //---------------------------------------------
        public string FiberIDName
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return NullValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    // FiberID is dereferenced without a null check. If it is null, the catch turns
                    // this into API_ERROR.
                    return _userInfo.FiberID.Name;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return NullValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.FiberID.Name != value))
                    {
                        _userInfo.FiberID.Name = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        //---------------------------------------------
        /// <summary> 
        /// Current index of the Name project 
        /// </summary> 
        //---------------------------------------------
        public int FiberIDIndex
        {
            get
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    // int.MinValue marks failure, both when not connected and on an API error. The
                    // last result code says which.
                    return int.MinValue;
                }

                Success();
                try
                {
                    InitUserInfo();
                    return _userInfo.FiberID.Index;
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                    return int.MinValue;
                }
            }
            set
            {
                // Check for a connection
                if (!IsConnected)
                {
                    NotConnected();
                    return;
                }

                Success();
                try
                {
                    InitUserInfo();
                    if ((_userInfo != null) && (_userInfo.FiberID.Index != value))
                    {
                        _userInfo.FiberID.Index = value;
                        _userInfoChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    // Handle unexpected API exceptions
                    OnApiError(ex);
                }
            }
        }
        
        #endregion

        //==================================================================================================
        #region Public Methods
        //==================================================================================================

        //--------------------------------------------------
        /// <summary>
        /// Gets an array containing the names of all of the custom fields.
        /// </summary>
        //--------------------------------------------------
        public string[] GetCustomFieldNames()
        {
            // Check for a connection
            if (!IsConnected)
            {
                NotConnected();
                return new string[0];
            }

            Success();
            try
            {
                InitUserInfo();
                // Names are copied into a new array. An empty UserInfo gives an empty array.
                return _userInfo.GetCustomFieldNames().ToArray();
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                OnApiError(ex);
                return new string[0];
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Gets the value associated with the given custom field name.
        /// </summary>
        //--------------------------------------------------
        public string GetCustomFieldValue(string fieldName)
        {
            // Check for a connection
            if (!IsConnected)
            {
                NotConnected();
                return NullValue;
            }

            try
            {
                InitUserInfo();
                // A missing field gives the FIELD_NOT_FOUND code string as the return value, so
                // callers must check the last code.
                if (!_userInfo.GetCustomFieldNames().Contains(fieldName))
                {
                    // Field name not found
                    return SetLastResultCode(ResultCodes.FIELD_NOT_FOUND);
                }

                Success();
                return _userInfo.GetCustomFieldValue(fieldName);
            }
            catch (NonSuccessResultException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                OnApiError(ex);
                return NullValue;
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Sets the custom field corresponding to the given fieldName to the given fieldValue.
        /// </summary>
        //--------------------------------------------------
        public string SetCustomFieldValue(string fieldName, string fieldValue)
        {
            // Check for a connection
            if (!IsConnected)
            {
                return NotConnected();
            }

            try
            {
                InitUserInfo();

                // If the given field already exists, change it
                var names = _userInfo.GetCustomFieldNames().ToArray();
                // An existing field is updated in place and keeps its position.
                if (names.Contains(fieldName))
                {
                    // Change the value of the specified custom field
                    _userInfo.SetCustomFieldValue(fieldName, fieldValue);
                    _userInfoChanged = true;
                }
                else
                {
                    // If there are already 2 custom fields, the oldest one is dropped to make room for the new one.
                    switch (names.Length)
                    {
                        case 0:
                            _userInfo.AddCustomField(fieldName, fieldValue);
                            _userInfoChanged = true;
                            break;

                        case 1:
                            _userInfo.AddCustomField(fieldName, fieldValue);
                            _userInfoChanged = true;
                            break;

                        // Example: fields [A, B] plus a new C become [B, C]. A is dropped, and B
                        // is re-added so that it comes before C.
                        case 2:
                            // Before adding new field
                            var name0 = names[0];
                            var name1 = names[1];
                            // B's value must be read before it is removed, otherwise it would be
                            // lost.
                            var value1 = _userInfo.GetCustomFieldValue(name1);

                            // Remove name0 and name1
                            _userInfo.RemoveCustomField(name0);
                            _userInfo.RemoveCustomField(name1);

                            // Re-add name1, then add new field at end
                            _userInfo.AddCustomField(name1, value1);
                            _userInfo.AddCustomField(fieldName, fieldValue);
                            _userInfoChanged = true;
                            break;
                    }
                }

                return Success();
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                return OnApiError(ex);
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Removes the custom field corresponding to the given fieldName.
        /// </summary>
        //--------------------------------------------------
        public string RemoveCustomField(string fieldName)
        {
            // Check for a connection
            if (!IsConnected)
            {
                return NotConnected();
            }

            try
            {
                InitUserInfo();

                // If the given field exists, then remove it.
                if (_userInfo.GetCustomFieldNames().Contains(fieldName))
                {
                    _userInfo.RemoveCustomField(fieldName);
                    _userInfoChanged = true;
                }

                return Success();
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                return OnApiError(ex);
            }
        }

        //--------------------------------------------------
        /// <summary>
        /// Commits report settings changes if there are any pending changes.
        /// </summary>
        //--------------------------------------------------
        public string CommitUserInfo()
        {
            // Check for a connection
            if (!IsConnected)
            {
                return NotConnected();
            }

            try
            {
                // Skip if there is no user info to commit.
                if (_fcproConfig != null)
                {
                    // Commit changes
                    if (_userInfoChanged)
                    {
                        _win.CommitConfig(_fcproConfig);
                    }

                    // Transfer ownership of UserInfo to FCPro
                    _fcproConfig = null;
                    _userInfo = null;
                    _userInfoChanged = false;
                }

                return Success();
            }
            catch (Exception ex)
            {
                // Handle unexpected API exceptions
                return OnApiError(ex);
            }
        }

        #endregion

        /// <summary>
        /// The snapshot is taken only once and reused until a commit or Dispose. After Dispose the
        /// helper reports NOT_CONNECTED, and the getters never touch _userInfo.
        /// </summary>
        private void InitUserInfo()
        {
            // Check for a connection and early-exit if not connected to something
            if (!IsConnected) { return; }

            // Lazy-init user info
            if (_fcproConfig == null)
            {
                _fcproConfig = _win.GetConfig();
                _userInfo = _fcproConfig.UserInfo;
                _userInfoChanged = false;
            }
        }
    }
}
