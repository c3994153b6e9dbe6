/*
 * Represents one side's hearing aid as an XML-backed office-system item and adds a product name
 * and a serial number. The save writes the description as the product name followed by the
 * translated side in parentheses, and the load reads the product name back from that description.
 * The serial number comes from the device blob in the record's public data, and a new blob holding
 * the serial number is written on each save. Simulation and None subtypes keep no serial number in
 * the record. For legacy items, initialization rewrites the subtype from IsSimulation.
 */
using System;
using System.Linq;
using System.Text;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.RawDataProvider;
using MineDex.OfficeSystem.RawDataProvider;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework.Data;
using static System.FormattableString;

namespace ProFit.OfficeSystem
{
	public class OfficeSystemHearingAid : OfficeSystemXmlItem, IOfficeSystemHearingAid
	{
		private string _productName;
		private string _serialNumber;

		public OfficeSystemHearingAid(Side side, OfficeSystemHearingAidSubType subType = OfficeSystemHearingAidSubType.ProFit_HearingAid)
			: base((byte) subType)
		{
			Side = side;
		}

		public OfficeSystemHearingAid(IOfficeSystemItemRecord itemRecord)
			: base(itemRecord)
		{
			Side = (itemRecord.Type == ProFit.OfficeSystem.Interface.ItemRecordType.HearingAid) ? Side.Left : Side.Right;
		}

		public override ProFit.OfficeSystem.Interface.ItemRecordType Type
		{
			get { return (Side != Side.Left) ? ProFit.OfficeSystem.Interface.ItemRecordType.HearingAidOppositeSide : ProFit.OfficeSystem.Interface.ItemRecordType.HearingAid; }
		}

		public OfficeSystemHearingAidSubType SubType
		{
			get { return (OfficeSystemHearingAidSubType) DataHeader.SubType; }
		}

		public virtual Side Side { get; private set; }

		public string ProductName
		{
			get { return _productName; }
			set { SetPersistedProperty(ref _productName, value); }
		}

		public string SerialNumber
		{
			get
			{
				// For Simulation and None subtypes the serial number is not stored in the record,
				// so no fetch is started and the field is returned as it is.
				if (IsSerialNumberPersisted && this.NeedsFetch)
				{
					Fetch();
				}
				return _serialNumber;
			}
			set { SetPersistedProperty(ref _serialNumber, value); }
		}

		public bool IsSimulation
		{
			// A legacy item counts as a simulation when it holds Data, and reading Data can itself
			// start a fetch.
			get { return (SubType == OfficeSystemHearingAidSubType.ProFit_HearingAidSimulation) || (IsLegacy && this.Data != null); }
		}

		/// <summary>Gets a value indicating whether <see cref="SerialNumber"/> is directly persisted in the IOfficeSystem item record.</summary>
		private bool IsSerialNumberPersisted
		{
			get { return (SubType != OfficeSystemHearingAidSubType.ProFit_HearingAidSimulation) && (SubType != OfficeSystemHearingAidSubType.ProFit_HearingAidNone); }
		}

		protected override void Initialize()
		{
			base.Initialize();
			if (IsLegacy)
			{
				// Replaces the subtype byte with 1 or 0 according to IsSimulation and keeps the
				// serialization version, so the item is still legacy afterwards.
				DataHeader = new OfficeSystemItemDataHeader(IsSimulation ? (byte) 1 : (byte) 0, DataHeader.SerializationVersion);
			}
		}

		protected override void InitializeMetadataFromRecord(IOfficeSystemItemRecord itemRecord)
		{
			// Takes the text before the last " (", so "Alpha 2 (Left)" gives "Alpha 2"; a null
			// description, or one without the delimiter, leaves _productName unchanged.
			int? ix = itemRecord.Description?.LastIndexOf(" (");
			if ((ix ?? -1) > -1)
			{
				_productName = itemRecord.Description.Substring(0, ix.Value).Trim();
			}
			base.InitializeMetadataFromRecord(itemRecord);
		}

		protected override byte[] GetPrivateDataFromRecord(IOfficeSystemItemRecord itemRecord)
		{
			if (IsSerialNumberPersisted)
			{
				// The serial number is read from the device blob only for subtypes that store it;
				// if parsing the blob returns null, the serial number is null too.
				_serialNumber = BlobProvider.GetPublicDataFromDeviceBlob(itemRecord.PublicData)?.SerialNumber;
			}
			return base.GetPrivateDataFromRecord(itemRecord);
		}

		protected override void UpdateItemRecordForSave(IOfficeSystemItemRecord itemRecord)
		{
			// A null ProductName adds nothing here, so the description starts with " (" and a
			// reload gives an empty product name.
			StringBuilder description = new StringBuilder(ProductName);
			description.Append(" ");
			description.Append(Invariant($"({UITranslator.GetString((Side == Side.Left) ? ProFitStringKeys.OSP_Side_Left : ProFitStringKeys.OSP_Side_Right)})"));
			itemRecord.Description = description.ToString();

			DevicePublicData devicePublicData = new DevicePublicData();
			devicePublicData.TypeName = _productName ?? string.Empty;
			devicePublicData.SerialNumber = _serialNumber ?? string.Empty;
			itemRecord.PublicData = BlobProvider.GetDeviceBlob(ManufacturerInfos.Instance.ProFitManufacturerInfo.ManufacturerCode, devicePublicData);
			itemRecord.DataTypeFormat = 100;
		}
		
		/// <summary>Gets the XML element name of the legacy item data.</summary>
		protected override string LegacyItemDataXmlElement
		{
			get { return "SelectionObject"; }
		}

		/// <summary>Indicates that legacy item data is not used for "Simulation" and "None" items.</summary>
		protected override bool IsLegacyItemDataOptional
		{
			get { return true; }
		}

	}
}
