/*
 * Wraps client information as a JSON-backed office-system item whose record type is always
 * ClientInformation and whose subtype is the data header's subtype byte.
 */
using System;
using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem
{
	/// <summary>An <see cref="IOfficeSystemClientInformation"/> implementation backed by a persistent ProFit.OfficeSystem item.</summary>
	public class OfficeSystemClientInformation : OfficeSystemJsonItem, IOfficeSystemClientInformation
	{
		public OfficeSystemClientInformation(OfficeSystemClientInformationSubType subType)
			: base((byte) subType)
		{
		}

		public OfficeSystemClientInformation(IOfficeSystemItemRecord itemRecord)
			: base(itemRecord)
		{
		}

		public override ProFit.OfficeSystem.Interface.ItemRecordType Type
		{
			get { return ProFit.OfficeSystem.Interface.ItemRecordType.ClientInformation; }
		}

		public OfficeSystemClientInformationSubType SubType
		{
			get { return (OfficeSystemClientInformationSubType) DataHeader.SubType; }
		}

		protected override void UpdateItemRecordForSave(IOfficeSystemItemRecord itemRecord)
		{
			// Only the RemoteProgramming subtype can be saved, and it gets a fixed description;
			// any other subtype throws NotImplementedException, so a new subtype needs a branch
			// here before it can be written.
			if (SubType == OfficeSystemClientInformationSubType.ProFit_ClientInformation_RemoteProgramming)
			{
				itemRecord.Description = "Remote Programming Identifier";
				return;
			}

			throw new NotImplementedException($"Unhandled {nameof(OfficeSystemClientInformationSubType)}: {SubType}");
		}

	}
}
