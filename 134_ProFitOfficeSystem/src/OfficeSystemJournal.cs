/*
 * Represents a journal entry as a JSON-backed office-system item with a user description and an
 * optional binary body. For the default ProFit_Journal subtype the description produces the stored
 * rich text; other subtypes, such as session notes, store a ready RTF body in public data. On
 * load, a description wrapped in square brackets is treated as the placeholder that the save
 * writes when no user description is set. UpdateSubType converts the given content to RTF and
 * switches the subtype in the same step.
 */
using System;
using System.Linq;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.RawDataProvider;
using ProFitStringEnums;

namespace ProFit.OfficeSystem
{
	public class OfficeSystemJournal : OfficeSystemJsonItem, IOfficeSystemJournal
	{
		public OfficeSystemJournal(OfficeSystemJournalSubType subType = OfficeSystemJournalSubType.ProFit_Journal)
			: base((byte) subType)
		{
		}

		public OfficeSystemJournal(IOfficeSystemItemRecord itemRecord)
			: base(itemRecord)
		{
		}

		protected override void Initialize()
		{
			base.Initialize();
			_userDescription = null;
		}

		public override ProFit.OfficeSystem.Interface.ItemRecordType Type
		{
			get { return ProFit.OfficeSystem.Interface.ItemRecordType.Journal; }
		}

		public OfficeSystemJournalSubType SubType
		{
			get { return (OfficeSystemJournalSubType) DataHeader.SubType; }
		}

		/// <summary>The journal description. The journal subtype dictates how this property is treated:
		/// RTF -  The description is added to item record metadata if present
		/// HMD - The body (see <see cref="Body"/>) is rendered from markdown to RTF.  
		/// </summary>
		public string UserDescription
		{
			get { return _userDescription; }
			set { SetPersistedProperty(ref _userDescription, value); }
		}
		private string _userDescription;

		public virtual byte[] Body
		{
			get 
			{ 
				if (this.NeedsFetch) 
				{ 
					Fetch();
				}
				return _body;
			}
		}

		public bool HasBody
		{
			// Always false for the ProFit_Journal subtype, even when Body holds bytes; other
			// subtypes need a non-empty Body, and the Body getter can start a fetch.
			get { return SubType != OfficeSystemJournalSubType.ProFit_Journal && Body != null && Body.Length != 0; }
		}
		private byte[] _body;

		protected override void InitializeMetadataFromRecord(IOfficeSystemItemRecord itemRecord)
		{
			if (!string.IsNullOrWhiteSpace(itemRecord.Description))
			{
				// "[Imported]" is skipped as a placeholder, while "Notes [1]" or "[a] b" are kept
				// as user text.
				if (!itemRecord.Description.StartsWith("[") || !itemRecord.Description.EndsWith("]"))
				{
					_userDescription = itemRecord.Description;
				}
			}
			base.InitializeMetadataFromRecord(itemRecord);
		}

		protected override byte[] GetPrivateDataFromRecord(IOfficeSystemItemRecord itemRecord)
		{
			// Non-default subtypes keep their body in public data, so it is copied into _body
			// before the base lookup.
			if (itemRecord.DataHeader.SubType != (byte)OfficeSystemJournalSubType.ProFit_Journal)
			{
				// Private data was saved

				// In ProFit journals, the whole item record is based on rich text, so handle that at the item level from public data
				_body = itemRecord.PublicData;
			}

			return base.GetPrivateDataFromRecord(itemRecord);
		}

		protected override void UpdateItemRecordForSave(IOfficeSystemItemRecord itemRecord)
		{
			itemRecord.Description = !string.IsNullOrWhiteSpace(UserDescription) ? UserDescription : $"[{UITranslator.GetString(ProFitStringKeys.OSP_Journal_ImportLegacy)}]";

			if (SubType == OfficeSystemJournalSubType.ProFit_Journal)
			{
				// Body is used when it is set; otherwise a blank UserDescription clears PublicData
				// and a non-blank one is converted to RTF.
				itemRecord.PublicData = Body ?? (string.IsNullOrWhiteSpace(UserDescription) ? (itemRecord.PublicData = null) : (itemRecord.PublicData = RtfUtils.ToRTF(UserDescription)));
			}
			else
			{
				itemRecord.PublicData = Body;
			}

			itemRecord.DataTypeFormat = 100;
		}

		public void UpdateSubType(OfficeSystemJournalSubType subType, string bodyContent = null)
		{
			byte[] body;
			switch (subType)
			{
				case OfficeSystemJournalSubType.ProFit_Journal:
					// Switching back to the default subtype converts plain content to RTF and
					// calls ClearData before the new body is compared.
					body = RtfUtils.ToRTF(bodyContent);
					ClearData();
					break;
				case OfficeSystemJournalSubType.ProFit_Journal_SessionNotes:
					body = RtfUtils.MarkdownToRTF(bodyContent);
					break;
				default:
					throw new NotImplementedException($"Unexpected journal sub-type: {subType}");
			}

			// The header gets the new subtype only when SetPersistedProperty reports a change,
			// meaning the new body differs byte for byte from the current one.
			if (SetPersistedProperty(ref _body, body, (a,b) => a.SequenceEqual(b)))
			{
				DataHeader = new OfficeSystemItemDataHeader((byte) subType, DataHeader.SerializationVersion);
			}
		}
	}
}
