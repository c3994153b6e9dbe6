namespace ProFit.OfficeSystem.PatientBase
{
	using System;

	using ProFit.OfficeSystem.PatientBase.Common;
	using ProFit.OfficeSystem.Interface;

	/// <summary>
	/// Wraps an API action. The data type wrapper reads through to the live action, so changes to
	/// the action show up there.
	/// </summary>
	public class PatientBaseActionWrapper : IAction
	{
		#region Public Interface
		#region Constructor
		public PatientBaseActionWrapper(IPatientBaseAction action)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}
			_action = action;
			_dataTypeWrapper = new PatientBaseDataTypeWrapper(_action);
		}

		public PatientBaseActionWrapper(ItemRecordType type)
		{
			// Creates a new, unsaved action through the shared static API. It fails if no wrapper
			// has supplied an API yet.
			_action = PatientBaseOfficeSystemWrapper.PatientBaseAPI.CreateAction(type);
			_dataTypeWrapper = new PatientBaseDataTypeWrapper(_action);
		}
		#endregion
		#region Accessors

		/// <summary>
		/// Return this action's Id (GUID).
		/// </summary>
		public Guid Id
		{
			get
			{
				return _action.Id;
			}
		}

		/// <summary>
		/// Return this action's module Id
		/// </summary>
		public int ModuleId
		{
			get
			{
				return _action.ModuleId;
			}
		}

		/// <summary>
		/// Return the data type for this action
		/// </summary>
		public IDataType DataType
		{
			get
			{
				return _dataTypeWrapper;
			}
		}

		/// <summary>
		/// Returns the create date for this action
		/// </summary>
		public DateTime CreateDate
		{
			get
			{
				return _action.CreateDate;
			}
		}

		/// <summary>
		/// Return the date when this action was last modified
		/// </summary>
		public DateTime LastModifiedDate
		{
			get
			{
				return _action.LastModifiedDate;
			}
		}

		/// <summary>
		/// Returns the user initials for the action.
		/// </summary>
		public string UserInitials
		{
			get
			{
				return _action.UserInitials;
			}
		}

		/// <summary>
		/// Return and set the Action Group
		/// </summary>
		public DateTime ActionGroup
		{
			// ActionGroup is a DateTime value that groups actions; the getter and setter pass
			// straight through to the stored action.
			get
			{
				return _action.ActionGroup;
			}
			set
			{
				_action.ActionGroup = value;
			}
		}

		/// <summary>
		/// Returns the description of the action.
		/// </summary>
		public String Description
		{
			get
			{
				return _action.Description;
			}
			set
			{
				_action.Description = value;
			}
		}			
		#endregion

		#region Methods

		/// <summary>
		/// Return the public areas data stored with this action.
		/// </summary>
		/// <returns> The byte array with the data stored in the public data.</returns>
		public byte[] GetPublicData()
		{
			return _action.GetPublicData();
		}

		/// <summary>
		/// Set the public areas data with this action.
		/// </summary>
		/// <param name="data"> An array of data to place into the public data area.</param>
		public void SetPublicData(byte[] data)
		{
			_action.SetPublicData(data);
		}

		/// <summary>
		/// Return the private areas data stored with this action.
		/// </summary>
		/// <returns> The byte array with the data stored in the private data.</returns>
		public byte[] GetPrivateData()
		{
			return _action.GetPrivateData();
		}

		/// <summary>
		/// Set the private areas data with this action.
		/// </summary>
		/// <param name="data"> An array of data to place into the private data area.</param>
		public void SetPrivateData(byte[] data)
		{
			_action.SetPrivateData(data);
		}

		/// <summary>
		/// Save this action
		/// </summary>
		public void Save()
		{
			// Data and description changes reach the stored record only through Save.
			_action.Save();
		}

		/// <summary>
		/// Delete this action
		/// </summary>
		public void Delete()
		{
			_action.Delete();
		}
		#endregion

		#endregion

		#region Data Members
		private IPatientBaseAction _action;
		private IDataType _dataTypeWrapper;
		#endregion
	}
}
