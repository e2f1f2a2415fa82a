/*
 * Lets the user view and edit the user-info text fields stored on an ORCA device. The constructor
 * creates one InfoField for every UserInfoFieldID and relays each field's change notifications.
 * The bound string properties read and write these fields through the map. Load reads every field
 * from the device on the thread pool and records the values as read. CommitChanges compares
 * against that record, so only edited fields are written back and reported to analytics.
 */
using System;
using System.Collections.Generic;

using DN = EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	public class DeviceUserInfoSetup : SetupGroup
	{
		/// <summary>
		/// Constructs an instance of the DeviceUserInfoSetup class.
		/// </summary>
		/// <param name="device">An IOrcaDevice instance.</param>
		/// <param name="eventScope">The event scope for the application.</param>
		/// <param name="loggerFactory">An object which can create ILogger instances</param>
		public DeviceUserInfoSetup(IOrcaDevice device, IEventScope eventScope, IMessageBoxService msgBoxSvc,
			ILoggerFactory loggerFactory)
			: base((DN.LocalizedString)"User Info", eventScope, loggerFactory, DN.MiscUtils.FullName(EventIDs.Window.DeviceSetupPreviewClosed), DN.MiscUtils.FullName(EventIDs.Window.DeviceSetupClosed))
		{
			_msgBoxSvc = msgBoxSvc;
			_device = device;
			_fieldsMap = new Dictionary<UserInfoFieldID, InfoField>();
			_initFieldValues = new Dictionary<UserInfoFieldID, string>();
			// Every enum value gets an entry, so the map lookups in the properties, DoLoad and
			// CommitChanges always find a field.
			foreach ( UserInfoFieldID fieldID in Enum.GetValues(typeof(UserInfoFieldID)) )
			{
				InfoField field = new InfoField();
				field.Name = fieldID.ToString();
				field.PropertyChanged += field_PropertyChanged;
				_fieldsMap.Add(fieldID, field);
			}

			this.IsLoaded = false; // load is asynchronous

			IsSidewinder = _device.DeviceFamily == EVTARA.FIT.Devices.DeviceFamily.Sidewinder;
		}

		/// <summary>
		/// Relays a field change under the field's Name, which is the enum member name such as
		/// UserInfo_Company rather than the wrapper property's name.
		/// </summary>
		private void field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(((InfoField)sender).Name);
		}

		public override void Load()
		{
			if ( !this.IsLoaded )
			{
				this.IsLoading = true;

				System.Threading.ThreadPool.QueueUserWorkItem(_ => DoLoad());
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread and makes one device read per field; IsLoaded becomes true
		/// only after every value and its snapshot are stored.
		/// </summary>
		private void DoLoad()
		{
			foreach ( UserInfoFieldID fieldID in Enum.GetValues(typeof(UserInfoFieldID)) )
			{
				string key = fieldID.ToString();
				string value = _device.GetUserInfoFieldValue(fieldID);

				// Update the field value
				_fieldsMap[fieldID].Value = value;

				// For keeping track of changes during user edit;
				_initFieldValues[fieldID] = value;
			}

			this.IsLoading = false;
			this.IsLoaded = true;
		}

		#region bound props

		/// <summary>
		/// Each bound property reads and writes its matching InfoField, so edits stay in memory
		/// until CommitChanges sends them.
		/// </summary>
		public string Company
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_Company].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_Company].Value = value;
			}
		}

		public string Address
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_Address].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_Address].Value = value;
			}
		}

		public string Customer
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_Customer].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_Customer].Value = value;
			}
		}

		public string Location
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_Location].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_Location].Value = value;
			}
		}

		public string JobID
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_JobID].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_JobID].Value = value;
			}
		}

		public string Operator
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_Operator].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_Operator].Value = value;
			}
		}

		public string CableID
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_CableID].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_CableID].Value = value;
			}
		}

		public string Connector
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_Connector].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_Connector].Value = value;
			}
		}

		public string JobComments
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_JobComments].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_JobComments].Value = value;
			}
		}

		public string FiberIDBase
		{
			get
			{
				return _fieldsMap[UserInfoFieldID.UserInfo_FiberIDBase].Value;
			}
			set
			{
				_fieldsMap[UserInfoFieldID.UserInfo_FiberIDBase].Value = value;
			}
		}

		private IOrcaDevice _device;

		private List<InfoField> _fields;

		private Dictionary<UserInfoFieldID, InfoField> _fieldsMap;

		private Dictionary<UserInfoFieldID, string> _initFieldValues;

		private IMessageBoxService _msgBoxSvc;

		/// <summary>
		/// True iff the device is a Sidewinder
		/// </summary>
		public bool IsSidewinder { get; private set; }

		#endregion //bound props

		public override void CommitChanges()
		{
			// Before DoLoad finishes there is no snapshot to compare against, so nothing is
			// written.
			if ( !this.IsLoaded )
			{
				return;
			}

			List<int> changedFields = new List<int>();
			foreach ( UserInfoFieldID field in Enum.GetValues(typeof(UserInfoFieldID)) )
			{
				// Update changed UserInfo fields
				if ( _fieldsMap[field].Value != _initFieldValues[field] )
				{
					// String inequality compares contents, so only fields whose text differs from
					// the value read at load are sent to the device.
					_device.SetUserInfoFieldValue(field, _fieldsMap[field].Value);
					// The numeric enum value is recorded for the analytics event.
					changedFields.Add((int)field);
				}
			}

			// Analytics
			if ( changedFields.Count > 0 )
			{
				Dictionary<string, string> props = new Dictionary<string, string>();
				string devName = _device.DisplayName;
				// Any display name that starts with "FiberChek" is reported as just "FiberChek",
				// so all such devices are grouped under one name.
				if ( devName.StartsWith("FiberChek") )
				{
					devName = "FiberChek";
				}

				props.Add("dev", devName);
				// The changed field IDs are joined as integers, e.g. "0,3" when the fields with
				// enum values 0 and 3 were edited.
				props.Add("changedFields", String.Join(",", changedFields));
				ActivityMonitor.Instance.TrackEvent("Device Setup", "Edit User Info", props, isNonInteractive: true);
			}
		}
	}
}
