/*
 * Binding wrapper around one user conflict. UserSource and ConflictType read and write the wrapped
 * data directly. NewUsername is only a local edit buffer, and CheckUsernameValidity copies it into
 * the wrapped data only when it passes validation. RenameMessage formats the name that was
 * actually copied in, not the edit buffer.
 */
using System;
using System.Globalization;
using System.Text;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	public class UserConflictDataViewWrapper : PropertyChangedViewModel
	{
		private IUserConflictData _userconflictData;

		public UserConflictDataViewWrapper(IUserConflictData data)
		{
			_userconflictData = data;

			NewUsername = string.Empty;
			IsValid = true;
		}

		public UserSource UserSource
		{
			get
			{
				return _userconflictData.UserSource;
			}
			set
			{
				_userconflictData.UserSource = value;

			}
		}

		public string Username { get { return _userconflictData.Username; } }
		public string NewUsername { get; set; }
		public bool IsValid { get; set; }
		public ConflictType ConflictType
		{
			get { return _userconflictData.ConflictType; }
			set { _userconflictData.ConflictType = value; }
		}

		public string RenameMessage
		{
			get
			{
				// When the committed name is the empty string, that empty string is returned
				// unchanged and no rename text is shown.
				if (_userconflictData.NewUsername != string.Empty)
				{
					return string.Format(CultureInfo.InvariantCulture, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.LabelRenameUserConflictPattern),
							_userconflictData.NewUsername);
				}
				else
					return _userconflictData.NewUsername;
			}
		}

		#region Public Methods

		public bool CheckUsernameValidity()
		{
			// The name is invalid if it is null, empty, or reported as unavailable by the wrapped
			// data.
			if (String.IsNullOrEmpty(NewUsername))
			{
				IsValid = false;
			}
			else if (!_userconflictData.IsUsernameAvailable(NewUsername))
			{
				IsValid = false;
			}
			else
			{
				IsValid = true;
			}

			if (IsValid)
			{
				_userconflictData.NewUsername = NewUsername;
                // Committing a name for an Admin also switches the conflict type to UserSource.
                if (_userconflictData.Role == PatientBaseRole.Admin)
					_userconflictData.ConflictType = ConflictType.UserSource;
			}
			// A change with no property name tells bindings that every property may have changed,
			// so IsValid and RenameMessage refresh together.
			OnPropertyChanged(null);
			return IsValid;
		}

		#endregion
	}
}
