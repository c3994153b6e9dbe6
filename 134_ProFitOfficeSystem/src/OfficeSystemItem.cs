/*
 * Defines a persisted item whose metadata comes from a library record and whose payload is loaded
 * on demand, BZip2-decompressed, and handed to the derived class to deserialize. A new item starts
 * dirty with no Id, while an item built from a record starts clean with NeedsFetch set.
 * SetPersistedProperty, Save and Clone load the payload before they replace or copy it. Save
 * serializes and compresses the payload, writes the record, and copies the record's Id and
 * metadata back. Clone and Delete return the item to the unsaved state.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Components.Json;
using System;
using System.IO;
using System.Runtime.Serialization;

using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem
{
    /// <summary>
    /// SubType is the high byte and SerializationVersion the low byte of the packed short.
    /// </summary>
    public struct OfficeSystemItemDataHeader : IEquatable<OfficeSystemItemDataHeader>
	{
		public byte SubType { get; }
		public byte SerializationVersion { get; }
		
		public OfficeSystemItemDataHeader(byte subType, byte serializationVersion)
		{
			SubType					= subType;
			SerializationVersion	= serializationVersion;
		}
		
		public OfficeSystemItemDataHeader(short dataTypeFormatExt)
		{
            // Sub-type 3 with version 2 packs to 0x0302. A sub-type of 0x80 or more gives a
            // negative short, but the sign-extended shift and mask still recover the byte, so the
            // two constructors round-trip.
            SubType				= (byte) ((dataTypeFormatExt >> 8) & 0xFF);
 			SerializationVersion	= (byte)  (dataTypeFormatExt       & 0xFF);
		}
		
		public short ToShort()
		{
			return (short)((SubType << 8) | SerializationVersion);
		}

		public bool Equals(OfficeSystemItemDataHeader other)
		{
			return SubType == other.SubType && SerializationVersion == other.SerializationVersion;
		}
		
		public override bool Equals(object obj)
		{
			if (!(obj is OfficeSystemItemDataHeader))
                return false;

			OfficeSystemItemDataHeader other = (OfficeSystemItemDataHeader) obj;
			return Equals(other);
		}
		
		public override int GetHashCode()
		{
			// Uses the same packing as ToShort but keeps it as a non-negative int.
			return SubType << 8 | SerializationVersion;
		}
	}
	
	public abstract class OfficeSystemItem : OfficeSystemBaseItem, IOfficeSystemItem, IOfficeSystemBaseItem
	{
		private DateTime _sessionTimestampUtc = DateTime.MinValue;
		private  byte[] _fastViewData		  = null;
		private  bool   _isDirty			  = false;
		
		public abstract ItemRecordType  Type { get; }
		/// <summary>
		/// Read in the base constructor before the derived constructor body runs, so an override
		/// must not depend on derived fields.
		/// </summary>
		protected abstract byte CurrentSerializationVersion { get; }

		/// <summary>
		/// Null until the first successful Save or a load from a record.
		/// </summary>
		public object Id { get; private set; } = null;

		public DateTime SessionTimestampUtc
		{
			get
			{
				return _sessionTimestampUtc;
			}

			protected set
			{
				_sessionTimestampUtc = DateTime.MinValue == value ? value : value.ToUniversalTime();
			}
		}

		public string UserInitials  { get; private set; } = null;
		public string Description   { get; private set; } = null;

		public OfficeSystemItemDataHeader DataHeader { get; protected set; }

		public byte[] FastViewData
		{
			get
			{
				return _fastViewData;
			}

			set
			{
				SetPersistedProperty<byte[]>(ref _fastViewData, value);
			}
		}

		/// <summary>True until the item is first saved: a new item has no record Id yet.</summary>
		public bool IsNew => Id == null;

		public virtual bool IsDirty
		{
			get
			{
				return _isDirty;
			}

			private set
			{
				if (_isDirty == value)
					return;

				_isDirty = value;
				IsDirtyChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public event EventHandler IsDirtyChanged;
		
		public OfficeSystemItem(byte subType) 
			: base() 
		{
			// Initialize leaves the item dirty and unsaved, with no payload to fetch.
			DataHeader = new OfficeSystemItemDataHeader(subType, CurrentSerializationVersion);
			Initialize();
		}
		
		public OfficeSystemItem(IOfficeSystemItemRecord itemRecord) 
			: base() 
		{
			DataHeader = itemRecord.DataHeader;
			// Records written by a newer version are rejected; older versions are accepted and are
			// rewritten with the current version on Save.
			if (DataHeader.SerializationVersion > CurrentSerializationVersion)
				throw new SerializationException($"Unable to initialize item with unexpected serialization version {DataHeader.SerializationVersion} (Type: {itemRecord.Type}, ID: {itemRecord.Id}, Session: {itemRecord.SessionTimestamp:O})");

			InitializeMetadataFromRecord(itemRecord);

			// Only metadata is read here; the payload is loaded on first use.
			NeedsFetch = true;
			IsDirty    = false;
		}
		
		protected override void Initialize()
		{
			Id                 = null;
			SessionTimestampUtc = DateTime.MinValue;
			CreateDateUtc       = DateTime.MinValue;
			UserInitials        = null;
			IsDirty             = true;
			NeedsFetch          = false;
			_fastViewData       = null;
		}
		
		public void SetDirty()
		{
			IsDirty = true;
		}
		
		/// <summary>
		/// Returns whether the stored value changed.
		/// </summary>
		protected bool SetPersistedProperty<T>(ref T storageField, T value, Func<T,T,bool> equalityComparer = null)
		{
			// Short-circuit if there's no change
			if (storageField == null == (value == null))
			{
				// Reached when both values are null or both are non-null; both null means no
				// change, while a null beside a non-null value always counts as a change.
				if (value == null)
					return false;
				
				if (equalityComparer != null)
				{
					if (equalityComparer(storageField, value))
						return false;
				}
				else
				{
					// Without a comparer, IEquatable and then object.Equals decide; arrays such as
					// FastViewData compare by reference, so a new array with the same bytes still
					// counts as a change.
					if (value is IEquatable<T> equatableValue && equatableValue.Equals(storageField))
						return false;	
					
					if (object.Equals(storageField, value))
						return false;
				}
			}
			
			// Short-circuit to ensure data is fetched
			if (NeedsFetch)
				Fetch(false);
			
			// Apply & flag
			storageField = value;
			// The pending fetch ran before the assignment, so the loaded payload cannot overwrite
			// the new value, and SetDirty then undoes the clean state Fetch set.
			SetDirty();
			return true;
		}
		
		public override void Fetch()
		{
			Fetch(false);
		}
		
		public (string debugData, long size) Fetch(bool debug = false)
		{
			using (var record = OfficeSystemLibrary.Instance.FindItem(Id))
			{
				// NeedsFetch is cleared before deserializing so that setters reached from
				// DeserializeItemData do not call Fetch again.
				base.Fetch();
				InitializeMetadataFromRecord(record);
				
				byte[] privateData = GetPrivateDataFromRecord(record);
                // With no payload the dirty state is left as it was, and the result is a null text
                // and a zero size.
                if (privateData == null)
                {
                    return default;
                }
                
				using (var stream = DecompressItemData(privateData))
				{
                    var debugData = DeserializeItemData(stream, debug);
                    IsDirty = false;

                    // The text and the compressed payload length are returned only when debug is
                    // set; otherwise the result is null and zero.
                    var result = !debug ? default((string, int)) : (debugData, privateData.Length);
                    return (result.Item1, result.Item2);
				}
			}
		}

		public virtual void Unfetch()
		{
			// Refusing while dirty keeps unsaved changes from being dropped by the next reload.
			if (IsDirty)
				throw new System.InvalidOperationException($"{this.GetType().Name} is dirty and cannot be unfetched.");
			NeedsFetch = true;
		}

        public void Save(DateTime sessionTimestamp)
		{
			if (sessionTimestamp.Kind != DateTimeKind.Utc)
				sessionTimestamp = sessionTimestamp.ToUniversalTime();
			
			BasicLogManager.GetLogger( this.GetType() ).Info($"Saving item: '{Description}' (ID: {Id}, Session: {sessionTimestamp:O})", null );

			// The payload is loaded first so that the serialized data includes the stored values.
			if (NeedsFetch)
				Fetch(false);

			// A null Id creates a new record of this Type; otherwise the existing record is
			// updated.
			using (IOfficeSystemItemRecord itemRecord = null == Id ? OfficeSystemLibrary.Instance.CreateItem( Type ) : OfficeSystemLibrary.Instance.FindItem( Id ))
			{
				byte[] privateData = SerializeItemData();
                // Null or empty data is stored uncompressed as is.
                if (privateData != null && privateData.Length > 0)
                {
                    // Compress with BZip2 Level 9 (max compression, lower speed)
                    using (MemoryStream inputStream = new MemoryStream(privateData))
                    {
                        using (MemoryStream compressedStream = inputStream.CompressBZip2(9))
                        {
                            privateData = compressedStream.ToArray();
                        }
                    }
                }
				
				itemRecord.SessionTimestamp = sessionTimestamp;
				// The header is written with the current version, so saving an older item upgrades
				// it.
				itemRecord.DataHeader       = new OfficeSystemItemDataHeader(DataHeader.SubType, CurrentSerializationVersion);
				itemRecord.PrivateData      = privateData;

				UpdateItemRecordForSave(itemRecord);
				
				if (null != FastViewData)
				{
					itemRecord.SetFastView(FastViewData);
				}
				
				itemRecord.Save();
				
				// If the record still has no Id, the item keeps its old metadata and stays dirty.
				if (itemRecord.Id != null)
				{
					DataHeader            = itemRecord.DataHeader;
					Id                    = itemRecord.Id;
					UserInitials          = itemRecord.UserInitials;
					SessionTimestampUtc   = itemRecord.SessionTimestamp;
					CreateDateUtc         = itemRecord.CreateDate;

					IsDirty = false;
				}
			}
		}
		
		public void Clone()
		{
			if (NeedsFetch)
				Fetch(false);
			
			// Initialize drops the Id and metadata but not the payload held by the derived class,
			// so the next Save creates a new record holding a copy of that data.
			Initialize();
		}

		public void Delete()
		{
			using (IOfficeSystemItemRecord itemRecord = OfficeSystemLibrary.Instance.FindItem( Id ))
			{
				if (null != itemRecord) itemRecord.Delete();
			}
			
			// Afterwards the item is again an unsaved new item: dirty and without an Id.
			Initialize();
		}
		
		protected abstract void UpdateItemRecordForSave(IOfficeSystemItemRecord itemRecord);
		
		protected abstract string DeserializeItemData(System.IO.MemoryStream itemDataStream, bool debug);
		protected abstract byte[] SerializeItemData();
		
		protected virtual void InitializeMetadataFromRecord(IOfficeSystemItemRecord itemRecord)
		{
			// Both checks run before any field changes, so a bad record leaves the metadata
			// untouched.
			if (null == itemRecord) throw new ArgumentNullException("itemRecord");
			if (null == itemRecord.Id) throw new InvalidOperationException("Record has null ID; item cannot be initialized.");
			
			Id                 = itemRecord.Id;
			UserInitials       = itemRecord.UserInitials;
			SessionTimestampUtc = itemRecord.SessionTimestamp;
			// Description is set only here, not in Save's copy-back.
			Description         = itemRecord.Description;
			CreateDateUtc       = itemRecord.CreateDate;
		}
		
		protected virtual byte[] GetPrivateDataFromRecord(IOfficeSystemItemRecord itemRecord)
		{
			return itemRecord.PrivateData;
		}
		
		protected virtual MemoryStream DecompressItemData(byte[] data)
		{
			// The input stream is disposed when the method returns; the caller disposes the
			// returned stream.
			using var inputStream = new MemoryStream(data);
			return inputStream.DecompressBZip2();
		}
	}
}
