using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using ModuleApiProxyLib;
using ProFit.OfficeSystem.Noah4;
using ProFit.OfficeSystem.Interface;
using SharedLib.Models;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.OfficeSystem.Noah4Zendavex
{
	/// <summary>
	/// Wraps one stored session record; blobs load lazily and timestamps are normalised on
	/// construction, so reads after a save reflect local state, not the service.
	/// </summary>
	[SupportedOSPlatform("windows")]
	internal class Noah4ZendavexAction : IAction
	{
		private readonly INoah4ZendavexApi _apiInstance;
		private byte[] _privateData;
		private byte[] _publicData;
		private Noah4FastView _fastView;
		/// <summary>
		/// True means neither blob has been loaded yet; cleared once after the first fetch, so
		/// later sets are never overwritten by a refetch.
		/// </summary>
		private bool _needsFetch = true;
		private readonly object _fetchLock = new();

		public Noah4ZendavexAction(INoah4ZendavexApi apiInstance, SharedLib.Models.Action act)
		{
			_apiInstance = apiInstance;

			Id = act.Id;
			ModuleId = act.ModuleId;
			DataType = new Noah4ZendavexDataType(act.DataType);
			// DataType must be assigned before these calls, since the UTC-or-not decision reads
			// its Code and FormatExt.
			CreateDate = InterpretNoahDateTime(act.Id, act.CreateDate, false);
			LastModifiedDate = InterpretNoahDateTime(act.Id, act.LastModifiedDate, false);
			ActionGroup = InterpretNoahDateTime(act.Id, act.ActionGroup, true);
			Hidden = act.Hidden;
			UserInitials = act.UserInitials;
			Description = act.Description;

			// Blobs are retrieved only as they are needed. If they are non-null here, they came from
			// GetActionEx within the 20 MB limit and can be served immediately without a network call.
			_privateData = act.PrivateData;
			_publicData = act.PublicData;
			// Fetch only when both blobs are null; if just one came back, the other stays null and
			// is never fetched.
			_needsFetch = _privateData == null && _publicData == null;
		}

		/// <summary>
		/// Builds an unsaved record (Id 0), so Save will create it and Delete will do nothing until
		/// then.
		/// </summary>
		public Noah4ZendavexAction(INoah4ZendavexApi apiInstance, ItemRecordType type)
		{
			_apiInstance = apiInstance;
			DataType = new Noah4ZendavexDataType { Code = (short)type };
			Hidden = type == ItemRecordType.CustomGeminiData;
			// No blobs on the record itself — a DAT record carries its dat bytes as its private data (set separately).
			_needsFetch = false;
		}

		public int Id { get; private set; }
		public int ModuleId { get; private set; }
		public DateTime CreateDate { get; private set; }
		public IDataType DataType { get; }
		public DateTime LastModifiedDate { get; private set; }
		public string UserInitials { get; private set; }
		public DateTime ActionGroup { get; set; }
		public bool Hidden { get; set; }
		public string Description { get; set; }

		public IAction ConvertData(short convertToFormat)
		{
			var zendavexAction = AsyncHelper.RunSync(async () =>
			{
				return await ModuleApiLib.Instance.ConvertAction(Id, convertToFormat);
			});
			return new Noah4ZendavexAction(_apiInstance, zendavexAction);
		}

		public byte[] GetPrivateData()
		{
			FetchBlobs();
			return _privateData;
		}

		public void SetPrivateData(byte[] data)
		{
			// Fetch before overwriting, otherwise a later fetch would replace the caller's data
			// with the stored copy.
			FetchBlobs();
			_privateData = data;
		}

		public byte[] GetPublicData()
		{
			FetchBlobs();
			return _publicData;
		}

		public void SetPublicData(byte[] data)
		{
			FetchBlobs();
			_publicData = data;
		}

		internal Noah4FastView FastView => _fastView;
		public void SetFastView(Noah4FastView fastView) => _fastView = fastView;

		/// <summary>
		/// Ensures both blobs are populated, fetching from the service only if the initial summary response did
		/// not include them (i.e. the record exceeds the 20 MB cap of GetActionEx).
		/// </summary>
		private void FetchBlobs()
		{
			// The lock makes concurrent getters trigger at most one service call per instance.
			lock (_fetchLock)
			{
				if (!_needsFetch)
				{
					return;
				}

				var zendavexAction = AsyncHelper.RunSync(async () =>
				{
					return await ModuleApiLib.Instance.GetAction(Id);
				});
				_privateData = zendavexAction.PrivateData;
				_publicData = zendavexAction.PublicData;
				_needsFetch = false;
			}
		}

		public void Save()
		{
			SharedLib.Models.Action zendavexAction = new()
			{
				Id = Id,
				ActionGroup = ActionGroup,
				DataType = new SharedLib.Models.DataType { Code = DataType.Code, Format = DataType.Format, FormatExt = DataType.FormatExt },
				Hidden = Hidden,
				Description = Description ?? string.Empty,
				PrivateData = GetPrivateData(),
				PublicData = GetPublicData(),
				FastView = FastView != null ? new SharedLib.Models.FastView { Format = (short)FastView.Format, Data = FastView.Data } : null,
			};

			// Blobs are gathered before the save call, so a lazy fetch happens here if nothing was
			// read earlier.
			var actionId = AsyncHelper.RunSync(async () => await SaveAction(zendavexAction));
			// intentionally flushing the in memory caches even after MIT save is done. 
			_apiInstance.ClearSessionCache();

			// Local clock, not the service's stamp, so this can differ slightly from what the
			// service stored.
			LastModifiedDate = DateTime.Now;
			// Id 0 means this save created the record; only then are the creation fields filled in
			// locally.
			if (Id == 0)
			{
				Id = actionId;
				CreateDate = LastModifiedDate;
				UserInitials = _apiInstance.CurrentUser.Initials;
				ModuleId = ManufacturerInfos.Instance.ProFitManufacturerInfo.ModuleID;
			}
		}

		private async Task<int> SaveAction(SharedLib.Models.Action saveAction)
		{
			if (saveAction.Id == 0)
			{
				var newAction = new NewAction
				{
					ActionGroup = NormalizeOutgoingActionGroup(saveAction.ActionGroup),
					DataType = saveAction.DataType,
					Hidden = saveAction.Hidden,
					Description = saveAction.Description,
					PrivateData = saveAction.PrivateData,
					PublicData = saveAction.PublicData,
					FastView = saveAction.FastView,
				};
				// A date of service is sent only when the session falls on a day other than today;
				// e.g. a stamp from yesterday local time is passed with Unspecified kind, today's
				// stamp is passed as null.
				DateTime? dateOfService = saveAction.ActionGroup.ToLocalTime().Date != DateTime.Today
					? DateTime.SpecifyKind(saveAction.ActionGroup.ToLocalTime(), DateTimeKind.Unspecified)
					: null;
				var createdId = await ModuleApiLib.Instance.CreateAction(newAction, dateOfService).ConfigureAwait(false);
				RecordActionCreated(createdId);
				return createdId;
			}
			else
			{
				var action = await ModuleApiLib.Instance.GetAction(saveAction.Id).ConfigureAwait(false);
				if (action == null)
				{
					// Returns 0 when the record no longer exists, so Save on an existing Id leaves
					// Id unchanged and still clears the cache.
					return 0;
				}
				action.ActionGroup = NormalizeOutgoingActionGroup(saveAction.ActionGroup);
				action.DataType = saveAction.DataType;
				action.Description = saveAction.Description;

				// Private and/or Public data could have been updated, but the service responds faster when actions are updated separately
				var saveActionPrivate = saveAction.PrivateData;
				// Assign only on change so unchanged blobs are not re-sent.
				if (!AreArraysEqual(action.PrivateData, saveActionPrivate))
				{
					action.PrivateData = saveActionPrivate;
				}

				var saveActionPublic = saveAction.PublicData;
				if (!AreArraysEqual(action.PublicData, saveActionPublic))
				{
					action.PublicData = saveActionPublic;
				}

				var saveActionFastViewData = saveAction.FastView?.Data;
				// A missing local fast view removes the stored one instead of keeping it.
				if (saveActionFastViewData == null)
				{
					action.FastView = null;
				}
				else if (action.FastView == null || AreArraysEqual(action.FastView.Data,saveActionFastViewData) == false)
				{
					action.FastView ??= new FastView();
					action.FastView.Data = saveActionFastViewData;
					action.FastView.Format = saveAction.FastView.Format;
				}

				await ModuleApiLib.Instance.UpdateAction(action).ConfigureAwait(false);
				// Updated records are tracked too, so their next read converts the action group
				// back to local time.
				RecordActionCreated(action.Id);
				return action.Id;
			}
		}

		/// <summary>
		/// Null equals null, null never equals an array, otherwise lengths then elements are
		/// compared.
		/// </summary>
		private static bool AreArraysEqual<T>(T[] a, T[] b)
		{
			if ((a == null && b != null) || (a != null && b == null))
			{
				return false;
			}

			if (a?.Length != b?.Length)
			{
				return false;
			}

			if (a != null && b != null)
			{
				return a.SequenceEqual(b); 
			}

			return a == null && b == null;
		}

		public void Delete()
		{
			// Unsaved records have nothing on the service to remove.
			if (Id == 0)
			{
				return;
			}

			AsyncHelper.RunSync(async () =>
			{
				await ModuleApiLib.Instance.RemoveAction(Id);
			});

			_apiInstance.ClearSessionCache();
		}

		/// <summary>
		/// Shared across all instances and never pruned; holds ids whose action group must be read
		/// back as local time.
		/// </summary>
		public static ConcurrentDictionary<int, bool> NoahCachedActions = new ConcurrentDictionary<int, bool>();

		private DateTime InterpretNoahDateTime(int actionId, DateTime noahDateTime, bool isActionGroup = false)
		{
			// Every non-group stamp, code 1, and codes 129 to 132 with FormatExt 0 count as
			// UTC-format stamps.
			bool isUtcFormat = (!isActionGroup ||
				DataType.Code == 1 ||
				DataType.FormatExt == 0 && (DataType.Code == 129 || DataType.Code == 130 || DataType.Code == 131 || DataType.Code == 132));
			
			if (isUtcFormat)
			{
				// The oldest format, Noah 3.13 and below, timestamps the date/time of saving action in UTC time and
				//   Get Action Ver 0 API automatically converted back to local time for us, customers and developers alike.
				// GetActionEx API returns these timestamps in Utc time and so we convert their local timezone by adding necessary Utc offset.
				return _apiInstance.IsNoahES
					? noahDateTime.ToLocalTime()
					: DateTime.SpecifyKind(noahDateTime, DateTimeKind.Local);
			}
			
			// All other extended format timestamps are in Utc time and GetActionEx API correctly returns them in Utc;
			// However, in case when caller needs action group in local time (given Action is created using Session Timestamp in application's local time)
			// we return converted action group timestamp to local time to keep the scale/anchor across actions in the same session
			if (isActionGroup && NoahCachedActions.ContainsKey(actionId))
			{
				// Caller using extended API requested local time of Action Group timestamp. Time should be same as one previously set (which resulted in correct Utc value).
				noahDateTime = noahDateTime.ToLocalTime();
			}

			// Action Group timestamp will be mathematically corrected afterwards once our caller has validated in local time
			// For all other cases, GetActionEx APIs return the correct userstamps and timestamps after the above conversions.
			return DateTime.SpecifyKind(noahDateTime, DateTimeKind.Utc);
		}

		// Applied outbound on every Save path (new and updated). Converts the caller's application-local-time
		// session stamp to UTC when the caller has opted into local-time Action Group semantics. No-op otherwise.
		internal static DateTime NormalizeOutgoingActionGroup(DateTime actionGroup) =>
			OfficeSystemRoot.Instance.ConvertsSessionTimestampToLocal
				? DateTime.SpecifyKind(actionGroup, DateTimeKind.Local)
				: actionGroup;

		// Remember an action whose stored timestamps are wall-clock-local-labeled-as-Utc (Noah 4 legacy iSesh
		// behavior) so that its next read restores the same stamp. Tracking is only needed by callers that have
		// opted into normalized local-time Action Group semantics; otherwise no-op.
		internal static void RecordActionCreated(int actionId)
		{
			// With local-time semantics off, nothing is tracked and reads keep action groups as
			// UTC.
			if (OfficeSystemRoot.Instance.ConvertsSessionTimestampToLocal)
			{
				NoahCachedActions[actionId] = true;
			}
		}
	}
}
