/*
 * Stores and loads OfficeSystem items as database actions, and leaves the storage itself to
 * subclasses through the abstract action methods. Save finds or creates the action, serializes the
 * item into it with SerializationWrapper and saves it. It then joins new items to the current
 * session and saves referenced children. Loading calls FindAction, then the static DeserializeInfo
 * or DeserializeItem helpers, which log failures and return null. BuildItemsCollection and
 * GetMostRecentSessionDateTime walk every action through IterateActions with one
 * SerializationCacheContext per walk, so an action that failed to decode once is not parsed again
 * in that walk.
 */
using System;
using System.Resources;
using System.Diagnostics;

using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interfaces;

namespace MineDex.OfficeSystem.Noah3Compatibility
{
	/// <summary>
	/// Provides access to OfficeSystem business items stored in Noah 3 database
	/// </summary>
	public abstract class Noah3CompatibilityLibrary : OfficeSystemLibrary
	{
		/// <summary>
		/// Use OfficeSystemLibrary.Instance to retrieve a reference to this object,
		/// when its type is defined as OfficeSystemLibrary.
		/// </summary>
		public static new Noah3CompatibilityLibrary Instance { get { return (Noah3CompatibilityLibrary)OfficeSystemLibrary.Instance; } }

		public string UserPreferencesFileName { get { return "UserPreferences.zip"; } }

		
		#region inner class declarations

		/// <summary>
		/// Delegate used to iterate an action list applying the delegate's
		/// method for each OfficeSystem item.
		/// </summary>
		public delegate bool ActionDelegate(IActionWrapper action, SerializationCacheContext cacheContext);
		#endregion inner class declarations

		#region abstract methods

		/// <summary>
		/// Subclasses call callback for every stored action and pass the shared cacheContext along;
		/// the public overload creates that context and disposes it.
		/// </summary>
		protected abstract bool IterateActions(ActionDelegate callback, SerializationCacheContext cacheContext);

		/// <summary>
		/// Iterates through the actions in the database with the specified
		/// data type code, calling the specified delegate on each action.
		/// </summary>
		/// <param name="callback">delegate containing the method to call for each action</param>
		/// <returns>true if all actions were processed</returns>
		protected abstract bool IterateActions(ActionDelegate callback, Noah3DataTypeCode noah3DataTypeCode, SerializationCacheContext cacheContext);

		/// <summary>
		/// Saves an action to the database.
		/// </summary>
		public abstract void SaveAction(IActionWrapper action);

		/// <summary>
		/// Saves an association to the current session to the database
		/// </summary>
		/// <param name="action"></param>
		public abstract void AddToCurrentSession(IActionWrapper action);

		/// <summary>
		/// Save calls this after the item's own action has been disposed, to store any child items;
		/// the early returns for deleted items skip it.
		/// </summary>
		public abstract void SaveReferencedAction(OfficeSystemItem item);

		/// <summary>
		/// Save uses this for new items, and for existing items whose stored action has gone
		/// missing; callers dispose the result.
		/// </summary>
		public abstract IActionWrapper CreateAction(OfficeSystemItem item);
		/// <summary>
		/// Callers handle OfficeSystemItemNotFoundException when no action matches; CreateItem and
		/// the string-returning Fetch also accept a null result.
		/// </summary>
		public abstract IActionWrapper FindAction(OfficeSystemToken token);
		#endregion  abstract methods

		#region base class overrides

		/// <summary>
		/// Order matters: PreSave runs first, then the action is found or created. Deleted items
		/// are handled before any serialization, and partial items are first deserialized from
		/// their stored action. Only then is the item serialized into the action and saved.
		/// </summary>
		public override void Save(OfficeSystemItem item)
		{
			OfficeSystemToken token = (OfficeSystemToken)item.Token;
			IActionWrapper action = null;
			try
			{
				item.PreSave();

				// this is a new item, create a new action...
				if (item.IsNew)
				{
					// A new item already marked deleted has nothing stored, so returning here
					// avoids creating an action only to delete it; referenced children are not
					// saved either.
					if (item.IsDeleted)
						return; // otherwise would create a new action just to have it deleted

					action = CreateAction(item);
				}
				else // This item already exists
				{
					try
					{
						action = FindAction(token);
					}
					catch (OfficeSystemItemNotFoundException)
					{
						// if its already deleted just create it anyway

						// its ok, just already deleted
						BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1, "", null);

						// When the stored action has vanished, a deleted item is simply dropped,
						// and a live item is marked new and recreated so the save still goes
						// through.
						if (item.IsDeleted)
							return;

						item.SetNew();
						action = CreateAction(item);
					}

					// Deleting an existing action ends Save here; the finally block still disposes
					// the action, but referenced children are not saved.
					if (item.IsDeleted)
					{
						action.Delete();

						return; // done with deletion...
					}

					// if item is partial, fetch the item first...
					if (item.NeedsFetch)
						DeserializeItem(action);
				}

				SerializationWrapper serializationWrapper = new SerializationWrapper();

				serializationWrapper.Serialize(item, action);
				// After saving, items that are still flagged new, including ones recreated through
				// SetNew, are attached to the current session.
				SaveAction(action);

				// if New... Add to action group, like add to current session.
				if (item.IsNew)
					AddToCurrentSession(action);
			}
			finally
			{
				// Runs on every path, including the early returns for deleted items, so each
				// action found or created is released.
				if (action != null) action.Dispose();
			}

			// Save any of the items children, if necessary...
			SaveReferencedAction(item);
		}

		/// <summary>
		/// Returns the already loaded item for this token when one exists. Otherwise it builds an
		/// item from the stored action's info alone, without reading the item content. A missing
		/// action, undecodable info or OfficeSystemItemNotFoundException all give null.
		/// </summary>
		public override OfficeSystemItem CreateItem(OfficeSystemToken token)
		{
			IActionWrapper action = null;
			try
			{
				OfficeSystemItem item = OfficeSystemRoot.Instance.FindExistingItem(token.TokenID);
				if (item != null)
					return item;
				
				action = FindAction(token);
				if (action == null) return null;

				OfficeSystemInfo info = DeserializeInfo(action, token.CacheContext);
				if (info == null) return null;

				return CreateItem(info);
			}
			catch (OfficeSystemItemNotFoundException)
			{
				// its ok, just already deleted
				BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1, "", null);
				return null;
			}
			finally
			{
				if (action != null) action.Dispose();
			}
		}

		/// <summary>
		/// Fetches the the OfficeSystem item from its data store.
		/// </summary>
		/// <param name="item">The OfficeSystem item</param>
		public override void Fetch(OfficeSystemItem item)
		{
			IActionWrapper action = null;

			// A new item has no stored action yet, so there is nothing to read.
			if (item.IsNew)
				return; // nothing to fetch

			try
			{
				// DeserializeItem loads the stored content into the existing item found by the
				// stored token's ID; any exception, including a missing action, is logged and
				// ignored.
				action = FindAction((OfficeSystemToken)item.Token);
				OfficeSystemItem fetchedItem = DeserializeItem(action);
			}
			catch (Exception)
			{
				// lets silently fail this, they were trying to fetch a item that didn't exist,
				// or some other situation that isn't worth risking a crash for
				BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1, "", null);
				return;
			}
			finally
			{
				if (action != null) action.Dispose();
			}
		}

		/// <summary>
		/// Returns the private-data length and copies the stored info and item XML only into
		/// strings the caller passed as non-null, clearing them first. It returns 0 when the action
		/// is missing or its manufacturer differs from ProFitManufacturerInfo, and -1 when decoding
		/// fails. A not-found exception sets both strings to empty, even ones passed as null.
		/// </summary>
		public override int Fetch(OfficeSystemItem item, ref string infoString, ref string itemString)
		{
			int length = 0;
			IActionWrapper action = null;
			try
			{
				if (infoString != null)
					infoString = string.Empty;

				if (itemString != null)
					itemString = string.Empty;

				try
				{
					action = FindAction((OfficeSystemToken)item.Token);
					if (action == null) return 0;

					if (action.GetManufacturerInfo().Manufacturer !=
						ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer)
					{
						return 0;
					}

					SerializationWrapper swItem = new SerializationWrapper(item);
					swItem.DeserializeItem(action, ref infoString, ref itemString, ref length);

					return length;
				}
				catch (OfficeSystemItemNotFoundException)
				{
					// ignore, we will just return an empty string				
					BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1, "", null);

					infoString = string.Empty;
					itemString = string.Empty;
					return 0;
				}
			}
			finally
			{
				if (action != null) action.Dispose();
			}
		}

		/// <summary>
		/// Reads only the token from the action's info XML. A null action throws; any other failure
		/// is logged and gives null. With a cacheContext, token and info results for the same
		/// action ID are shared with other calls that use that context.
		/// </summary>
		public IOfficeSystemToken DeserializeToken(IActionWrapper action, SerializationCacheContext cacheContext = null)
		{
			if (action == null) throw new ArgumentNullException();

			try
			{
				SerializationWrapper serializationWrapper = new SerializationWrapper(cacheContext);
				return serializationWrapper.DeserializeToken(action);
			}
			catch (Exception e)
			{
				BasicLogManager.GetLogger(typeof(Noah3CompatibilityLibrary)).Debug("Unable to deserialize action info", e);
				return null;
			}
		}

		/// <summary>
		/// Like DeserializeToken, but also parses the info and attaches the token to it; a cached
		/// failure for the action ID gives null without parsing.
		/// </summary>
		internal static OfficeSystemInfo DeserializeInfo(IActionWrapper action, SerializationCacheContext cacheContext = null)
		{
			if (action == null) throw new ArgumentNullException();

			try
			{
				SerializationWrapper serializationWrapper = new SerializationWrapper(cacheContext);
				return serializationWrapper.DeserializeInfo(action);
			}
			catch (Exception e)
			{
				BasicLogManager.GetLogger(typeof(Noah3CompatibilityLibrary)).Debug("Unable to deserialize action info", e);
				return null;
			}
		}

		/// <summary>
		/// With no target item, the stored XML is read into the already loaded item whose token ID
		/// matches the stored token.
		/// </summary>
		public static OfficeSystemItem DeserializeItem(IActionWrapper action)
		{
			return DeserializeItem(action, null);
		}

		/// <summary>
		/// When item is given, the stored XML is read into it; no cache context is used on this
		/// path. Errors are logged and give null.
		/// </summary>
		public static OfficeSystemItem DeserializeItem(IActionWrapper action, OfficeSystemItem item)
		{
			if (action == null) throw new ArgumentNullException();

			try
			{
				SerializationWrapper serializationWrapper = new SerializationWrapper(item);
				item = serializationWrapper.DeserializeItem(action);
				return item;
			}
			catch (Exception e)
			{
				BasicLogManager.GetLogger(typeof(Noah3CompatibilityLibrary)).Debug("Unable to deserialize action item", e);
				return null;
			}
		}

		/// <summary>
		/// True when the action's manufacturer differs from ProFitManufacturerInfo's, the same test
		/// the string-returning Fetch applies inline.
		/// </summary>
		private static bool ManufacturerChanged(IActionWrapper action)
		{
			if (action.GetManufacturerInfo().Manufacturer !=
				ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer)
			{
				return true;
			}

			return false;
		}

		#endregion base class overrides

		/// <summary>
		/// Adds one lightweight item to items for each decodable action, using a fresh cache
		/// context for the walk; the flag returned by IterateActions is discarded.
		/// </summary>
		public void BuildItemsCollection(OfficeSystemItems items)
		{
			IterateActions(new ActionDelegate(
				delegate(IActionWrapper action, SerializationCacheContext cacheContext)
				{
					return AddAssociation(items, action, cacheContext);
				}));
		}

		/// <summary>
		/// Called from BuildItemsCollect as the delegate...
		/// </summary>
		/// <param name="items"></param>
		/// <param name="action"></param>
		/// <returns></returns>
		protected virtual bool AddAssociation(OfficeSystemItems items, IActionWrapper action, SerializationCacheContext cacheContext)
		{
			OfficeSystemItem item = null;
			OfficeSystemInfo info = null;

			// Null actions, undecodable info and items that cannot be created are skipped, and the
			// walk continues with the next action.
			if (action == null) return false;

			try
			{
				info = DeserializeInfo(action, cacheContext);
				if (info == null) return false;

				item = CreateItem(info);
				if (item == null) return false;

			}
			catch (Exception e)
			{
				BasicLogManager.GetLogger(GetType()).Info("Unable to deserialize action", e);
				return false;
			}
			
			// The item is built from info only, so it is flagged as needing a fetch and marked not
			// dirty; the action's user initials and modified date are copied onto it.
			item.SetUserInitials(action.UserInitials);
			item.SetLastModifiedDate(action.LastModifiedDate);
			item.SetNeedsFetch(true);
			item.SetDirty(false);
			items.Add(item);
			
			// Returns false whatever the outcome, as every path in this callback does.
			return false;
		}

		/// <summary>
		/// Iterates all actions and returns the latest create date of the stored sessions.
		/// </summary>
		/// <returns></returns>
		public override DateTime GetMostRecentSessionDateTime()
		{
			// Starts at DateTime.MinValue, which is returned when no Session info decodes; the
			// callback raises it whenever a Session info has a later CreateDate.
			DateTime mostRecentSessionDateTime = DateTime.MinValue;

			IterateActions(new ActionDelegate(
				delegate(IActionWrapper action, SerializationCacheContext cacheContext)
				{
					try
					{
						OfficeSystemInfo info = DeserializeInfo(action, cacheContext);
						if (info != null && info.SpecificType == OfficeSystemType.Session &&
							info != null && info.CreateDate > mostRecentSessionDateTime)
						{
							mostRecentSessionDateTime = info.CreateDate;
						}
					}
					catch (Exception e)
					{
						// A failing action is logged and the walk goes on.
						BasicLogManager.GetLogger(this.GetType()).Info("Unable to deserialize action", e);
					}
					return false;
				}));
			return mostRecentSessionDateTime;
		}

		/// <summary>
		/// Creates a cache context for a single walk and disposes it afterwards, so cached results
		/// do not outlive the iteration.
		/// </summary>
		public bool IterateActions(ActionDelegate callback)
		{
			using (SerializationCacheContext cacheContext = new SerializationCacheContext())
			{
				return IterateActions(callback, cacheContext);
			}
		}

		/// <summary>
		/// Same as the overload above, but only for actions with the given data type code.
		/// </summary>
		public bool IterateActions(ActionDelegate callback, Noah3DataTypeCode noah3DataTypeCode)
		{
			using (SerializationCacheContext cacheContext = new SerializationCacheContext())
			{
				return IterateActions(callback, noah3DataTypeCode, cacheContext);
			}
		}

		/// <summary>
		/// Applcation birthdate fields use a 1899 date to indicate they are blank, and the YYYYMMDD
		/// saved records are limited by the max value of an integer.
		/// NOTE: The noah_usr attribute dt_birth has default 12-30-1899, which causes a negative
		/// numeric birthdate
		/// </summary>
		public static DateTime CorrectBirthDate(ref DateTime retrievedBirthDate)
		{
			// The blank-marker date tested here, and any date later than the current time, both
			// become DateTime.MinValue; the argument is changed in place and also returned.
			if (retrievedBirthDate.Month == 12 &&
				retrievedBirthDate.Day == 30 &&
				retrievedBirthDate.Year == 1899)
			{
				retrievedBirthDate = DateTime.MinValue;
			}

			if (retrievedBirthDate > DateTime.Now)
			{
				retrievedBirthDate = DateTime.MinValue;
			}

			return retrievedBirthDate;
		}
	}
}
