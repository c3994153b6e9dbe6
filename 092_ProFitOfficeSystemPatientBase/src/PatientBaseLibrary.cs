/*
 * Adapts the shared office-system library to PatientBase. It stores user preferences through the
 * connected user or in a local Preferences.xml, loads the latest audiogram, creates and looks up
 * item records, and walks the current patient's sessions and actions. Each walk and lookup runs
 * from the last session to the first and from the last action to the first. It stops at the first
 * match or at the first callback that returns true. GetLatestAudiogram parks its target in a field
 * that FetchAudiogram fills during the walk, so those two run in that order.
 */
namespace ProFit.OfficeSystem.PatientBase
{
	using System;
	using System.Text;
	using System.Xml;
	using System.IO;
	using System.Security;

	using ProFit.Framework.Configuration;
	using ProFit.OfficeSystem.Interface;
	using ProFit.OfficeSystem.PatientBase.Common;
	using ProFit.OfficeSystem.PatientBase.Data.Common;
	using ProFit.Framework.Components;

	public class PatientBaseLibrary : OfficeSystemLibrary
	{
		#region Private Data
		/// <summary>
		/// Used as the parameter name reported when a null callback is passed to IterateItems.
		/// </summary>
		private const string CALLBACK = "callback";
		/// <summary>
		/// Message for the not-found exception FindItem throws when no session holds the requested
		/// id.
		/// </summary>
		private const string ACTION_DELETED_ERR = "The action has been deleted.";

		/// <summary>
		/// Singleton handling of the class.
		/// </summary>
		private PatientBaseLibrary()
		{
			// The static directory field is initialized before any instance constructor runs, so
			// it is ready here.
			_directoryInfo = new DirectoryInfo(_standalonePreferenceDirectory);
		}

		/// <summary>
		/// Create an instance of the interface handler if it has not already
		/// been created.
		/// </summary>
		public static void CreateInstance()
		{
			// Repeated calls create no second library once Instance is non-null.
			if (Instance != null)
			{
				return;
			}

			// The new object is not kept here; later access goes through Instance, which reads
			// OfficeSystemLibrary.Instance and casts it to this type.
			new PatientBaseLibrary();
		}

		/// <summary>
		/// Audiogram that is being updated. Reset after callbacks are done.
		/// </summary>
		private OfficeSystemAudiogram _audiogram;

		/// <summary>
		/// The default file extension for CDF files.
		/// </summary>
		internal const string FileExtension = ".saos";

		/// <summary>
		/// Metadata for patient directory, if any.
		/// </summary>
		private DirectoryInfo _directoryInfo;

		/// <summary>
		/// A string of the standalone directory location.
		/// </summary>
		private static readonly string _standalonePreferenceDirectory = AppPathManager.LocalApplicationDataDirectory;
		#endregion

		#region Public Interface

		/// <summary>
		/// Get an instance of the PatientBaseLibrary.
		/// </summary>
		public static new PatientBaseLibrary Instance => (PatientBaseLibrary)OfficeSystemLibrary.Instance;

        public static string GetPatientBaseVersion()
		{
			return PatientBaseRoot.Instance.PatientBaseOfficeSystem.GetVersion();
		}

		/// <summary>
		/// Stores preferences in PatientBase while connected, or overwrites a local file otherwise.
		/// </summary>
		public override void SetUserInfo(XmlDocument preferencesXml)
		{
			// A null document writes nothing on either path.
			if (preferencesXml == null)
			{
				return;
			}

			if (PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
			{
				PatientBaseRoot.Instance.PatientBaseOfficeSystem.CurrentUser.SetSetupData(preferencesXml);
			}
			else
			{
				// File.Create replaces any existing file. The OuterXml is written as UTF-8 without
				// a byte order mark, which GetUserInfo decodes the same way.
				using (FileStream userStream = File.Create(_directoryInfo.FullName + "\\Preferences.xml"))
				{
					var userByteArray = Encoding.UTF8.GetBytes(preferencesXml.OuterXml);
					userStream.Write(userByteArray, 0, userByteArray.Length);
				}
			}
		}

		/// <summary>
		/// Loads into the caller's document in place. Any failure on either path, including a null
		/// document or malformed XML, is logged and swallowed rather than thrown.
		/// </summary>
		public override void GetUserInfo(ref XmlDocument preferencesXml)
		{
			try
			{
				if (PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
				{
					var userPreferences = PatientBaseRoot.Instance.PatientBaseOfficeSystem.CurrentUser.GetSetupData();
					if (userPreferences != null)
					{
						// PatientBase setup data is handled as compressed. The
						// "UserPreferences.zip" entry is extracted, and a null result leaves the
						// document unchanged.
						using (var encodedResponse = new MemoryStream(userPreferences))
						using (var decompressedResponse = DataCompressionExtensions.DecompressZipArchiveEntry(encodedResponse, "UserPreferences.zip"))
						{
							if (decompressedResponse != null)
							{
								preferencesXml.Load(decompressedResponse);
							}
						}
					}
				}
				else
				{
					var userPreferencesLocation = _directoryInfo.FullName + "\\Preferences.xml";
					if (File.Exists(userPreferencesLocation))
					{
						using (var file = File.OpenRead(userPreferencesLocation))
						{
							// The whole file goes into one buffer sized to its length and is
							// decoded as UTF-8, matching SetUserInfo.
							var data = new byte[file.Length];
							file.Read(data, 0, data.Length);
							preferencesXml.LoadXml(Encoding.UTF8.GetString(data));
						}
					}
				}
			}
			catch
			{
				BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(SwallowedExceptions.PatientBaseContextMenu); //Occasionally ArgumentException is thrown to "magically" clear the "Preferences.xml" it's not an actual error and there's no need to log as incident so it's just logged. There's usually no solution to the Exception at this point as there's not UI access.
			}
		}
		#endregion

		[System.Diagnostics.DebuggerNonUserCode]
		public override void GetLatestAudiogram(OfficeSystemAudiogram audiogram)
		{
			// When disconnected, the audiogram is left untouched. PatientBaseAudiogram.Fetch then
			// sees no CreateDateUtc change and reports no update.
			if (!PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
			{
				return;
			}
			// FetchAudiogram writes into this field, so it must be set before the walk invokes the
			// callback.
			_audiogram = audiogram;

			// The walk returns true only if FetchAudiogram accepted a record. A missing patient or
			// no audiogram action raises OfficeSystemException, and PatientBaseAudiogram.Fetch
			// reacts by resetting the audiogram and rethrowing.
			if (!IterateItems(FetchAudiogram, ItemRecordType.Audiogram))
			{
				throw new OfficeSystemException("Null audiogram");
			}
			_audiogram = null;
		}

		/// <summary>
		/// Walk callback. It returns false to keep searching when the record has no audiogram data,
		/// and true after copying one into _audiogram, which ends the walk at the first match found
		/// going backwards.
		/// </summary>
		public bool FetchAudiogram(IOfficeSystemItemRecord itemRecord)
		{
			var audiogramDataBuffer = FetchRawAudiogramData(ref itemRecord);
			if (audiogramDataBuffer == null)   //  No audiogram exists in this record
			{
				return false;
			}

			// The record's data type format selects the audiogram format for both the XML
			// conversion and SetAudiogram.
			OfficeSystemAudiogramFormat format = (OfficeSystemAudiogramFormat)itemRecord.DataTypeFormat;
			var xmlAudiogram = GetLatestAudiogramXml(format, audiogramDataBuffer);
            // Only the first tuple item from GetLatestAudiogramXml is used, and the raw public
            // data is passed along with it.
            _audiogram.SetAudiogram(null, format, itemRecord.PublicData, xmlAudiogram.Item1);

            // PatientBaseAudiogram.Fetch compares this date with the one it saved beforehand to
            // detect a different audiogram. Clearing NeedsFetch marks the load complete.
            _audiogram.CreateDateUtc = itemRecord.CreateDate;
			_audiogram.NeedsFetch = false;
			return true;
		}

		#region Private Methods

		/// <summary>
		/// Fetch Raw audio buffer data from the given PatientBase Action.
		/// </summary>
		/// <param name="itemRecord"></param>
		/// <returns> Raw audiogram data</returns>
		private byte[] FetchRawAudiogramData(ref IOfficeSystemItemRecord itemRecord)
		{
			// A null record, a non-audiogram type or null public data all give null, which
			// FetchAudiogram treats as nothing to load.
			if (itemRecord == null)
			{
				return null;
			}

			if (itemRecord.Type != ItemRecordType.Audiogram)
			{
				return null;
			}

			return itemRecord.PublicData;
		}

		public override IOfficeSystemItemRecord CreateItem(ItemRecordType type)
		{
			// The action wrapper constructor creates a new action of this type through the static
			// PatientBase API.
			return new PatientBaseActionItemRecord(new PatientBaseActionWrapper(type));
		}

		public override IOfficeSystemItemRecord FindItem(object id)
		{
			var patient = PatientBaseRoot.Instance.PatientBaseOfficeSystem.CurrentPatient;
			// An unset patient wrapper is treated the same as a null one.
			if (patient == null || !patient.IsSet())
			{
				throw new ArgumentNullException("CurrentPatient");
			}

			var patientBaseItem = FindActionFromClientSessions(id, patient);
			if (patientBaseItem == null)
			{
				// The not-found case covers both an id no session holds and a patient with no
				// sessions.
				throw new OfficeSystemItemNotFoundException(id, ACTION_DELETED_ERR);
			}
			return new PatientBaseActionItemRecord(patientBaseItem);
		}

		/// <summary>
		/// Guid.Equals(object) is true only for a boxed Guid with the same value, so an id passed
		/// in another form, such as its string, never matches.
		/// </summary>
		private IAction FindAction(object id, ISession session)
		{
			var actions = session.Actions;
			if (actions == null || !actions.IsSet())
			{
				return null;
			}
			// Runs from the last action down, and each GetAction builds a fresh wrapper.
			for (var actionIndex = actions.Count - 1; actionIndex >= 0; actionIndex--)
			{
				IAction action = actions.GetAction( actionIndex);
				if (action.Id.Equals(id))
				{
					return action;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null when the patient's session list is null or unset. Otherwise it checks
		/// sessions from the last to the first and returns the first action whose id matches.
		/// </summary>
		private IAction FindActionFromClientSessions(object id, IPatient patient)
		{
			var sessions = patient.Sessions;
			if (sessions == null || !sessions.IsSet())
			{
				return null;
			}
			for (var sessionIndex = sessions.Count - 1; sessionIndex >= 0; sessionIndex--)
			{
				var action = FindActionFromClientSessionAt( id, sessions, sessionIndex);
				if (action != null)
				{
					return action;
				}
			}

			return null;
		}

		private IAction FindActionFromClientSessionAt(object id, ISessions sessions, int index)
		{
			var session = sessions.GetSession(index);
			return FindAction( id, session);
		}

		#endregion

		/// <summary>
		/// Record-type filtered walk. It returns false when disconnected or when no patient is set,
		/// otherwise whether any callback returned true.
		/// </summary>
		protected override bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback, ItemRecordType recordType)
		{
			if (!PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
			{
				return false;
			}

			var patient = PatientBaseRoot.Instance.PatientBaseOfficeSystem.CurrentPatient;
			if (patient == null || !patient.IsSet())
			{
				return false;
			}

			return IterateItems(patient, callback, recordType);
		}

		private bool IterateItems(IPatient patient, Func<IOfficeSystemItemRecord, bool> callback, ItemRecordType recordType)
		{
			if (!PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
			{
				return false;
			}

			if (callback == null)
			{
				throw new ArgumentNullException(CALLBACK);
			}
			var sessions = patient.Sessions;
			// Sessions are visited from the last index down to 0, and the walk stops at the first
			// session whose actions satisfy the callback.
			for (var sessionIndex = sessions.Count - 1; sessionIndex >= 0; sessionIndex--)
			{
				var session = sessions.GetSession( sessionIndex);
				if (IterateItems(session, callback, recordType))
				{
					return true;
				}
			}

			return false;
		}

		private bool IterateItems(ISession session, Func<IOfficeSystemItemRecord, bool> callback, ItemRecordType recordType)
		{
			if (!PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
			{
				return false;
			}

			// Null sessions and wrappers holding no session are skipped by returning false, so the
			// outer loop moves on.
			if (session == null || !session.IsSet())
			{
				return false;
			}
			var actions = session.Actions;
			if (actions == null || !actions.IsSet())
			{
				return false;
			}

			for (var actionIndex = actions.Count - 1; actionIndex >= 0; actionIndex--)
			{
				var nextItem = false;
				var action = actions.GetAction(actionIndex);
				// An action qualifies when its data type code equals the requested record type's
				// numeric value; for Audiogram, only actions whose Code is that enum value reach
				// the callback.
				if (action.DataType.Code == (int)recordType)
				{
					nextItem = true;
				}

				if (nextItem)
				{
					// Each record is disposed as soon as the callback returns. A callback must
					// copy what it needs, as FetchAudiogram copies public data and the date,
					// rather than keep the record.
					using (var item = new PatientBaseActionItemRecord(action))
					{
						if (callback(item))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Unfiltered walk. It selects actions by supported module rather than by record type, with
		/// the same connection and patient guards as the filtered walk.
		/// </summary>
		protected override bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback)
		{
			if (!PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
			{
				return false;
			}

			var patient = PatientBaseRoot.Instance.PatientBaseOfficeSystem.CurrentPatient;
			if (patient == null || !patient.IsSet())
			{
				return false;
			}

			return IterateItems(patient, callback);
		}

		private bool IterateItems(IPatient patient, Func<IOfficeSystemItemRecord, bool> callback)
		{
			if (!PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
			{
				return false;
			}
			if (callback == null)
			{
				throw new ArgumentNullException(CALLBACK);
			}
			var sessions = patient.Sessions;
			for (var sessionIndex = sessions.Count - 1; sessionIndex >= 0; sessionIndex--)
			{
				var session = sessions.GetSession(sessionIndex);
				if (IterateItems(session, callback))
				{
					return true;
				}
			}
			return false;
		}

		private bool IterateItems(ISession session, Func<IOfficeSystemItemRecord, bool> callback)
		{
			if (!PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
			{
				return false;
			}
			// This overload has no null check for the session; sessions without a set action
			// list are skipped. Actions whose module data is unsupported are skipped.
			var actions = session.Actions;
			if (actions == null || !actions.IsSet())
			{
				return false;
			}
			for (var actionIndex = actions.Count - 1; actionIndex >= 0; actionIndex--)
			{
				var action = actions.GetAction(actionIndex);
				if (!ManufacturerInfos.IsModuleDataSupported(action.ModuleId))
				{
					continue;
				}

				using (var item = new PatientBaseActionItemRecord(action))
				{
					if (callback(item))
					{
						return true;
					}
				}
			}

			return false;
		}
	
	}
}
