using System;
using System.Runtime.Serialization;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.OfficeSystem
{
	public class OfficeSystemItemFactory : IOfficeSystemItemFactory
	{
		/// <summary>Creates an <see cref="IOfficeSystemHearingAid" />.</summary>
		/// <param name="side">The devices <see cref="Side" />.</param>
		/// <param name="subType">[Optional] The <see cref="OfficeSystemHearingAid" />'s subtype (default = <see cref="OfficeSystemHearingAidSubType.ProFit_HearingAid" />).</param>
		/// <returns>Returns a new <see cref="IOfficeSystemHearingAid" /> instance.</returns>
		public IOfficeSystemHearingAid CreateHearingAid(Side side, OfficeSystemHearingAidSubType subType = OfficeSystemHearingAidSubType.ProFit_HearingAid)
		{
			// Creates new items; records loaded from storage go through CreateItem.
			return new OfficeSystemHearingAid(side, subType);
		}

		/// <summary>Creates an <see cref="IOfficeSystemFitting" />.</summary>
		/// <param name="side">The devices <see cref="Side" />.</param>
		/// <param name="subType">[Optional] The <see cref="OfficeSystemFitting" />'s subtype (default = <see cref="OfficeSystemFittingSubType.ProFit_Fitting" />).</param>
		/// <returns>Returns a new <see cref="IOfficeSystemFitting" /> instance.</returns>
		public IOfficeSystemFitting CreateFitting(Side side, OfficeSystemFittingSubType subType = OfficeSystemFittingSubType.ProFit_Fitting)
		{
			return new OfficeSystemFitting(side, subType);
		}

		/// <summary>Creates an <see cref="IOfficeSystemJournal" />.</summary>
		/// <param name="subType">[Optional] The <see cref="OfficeSystemJournal" />'s subtype (default = <see cref="OfficeSystemJournalSubType.ProFit_Journal" />).</param>
		/// <returns>Returns a new <see cref="IOfficeSystemJournal" /> instance.</returns>
		public IOfficeSystemJournal CreateJournal(OfficeSystemJournalSubType subType = OfficeSystemJournalSubType.ProFit_Journal)
		{
			return new OfficeSystemJournal(subType);
		}

		/// <summary>Creates an <see cref="IOfficeSystemMeasurement" />.</summary>
		/// <param name="side">The devices <see cref="Side" />.</param>
		/// <param name="subType">The <see cref="OfficeSystemMeasurement" />'s subtype.</param>
		/// <returns>Returns a new <see cref="IOfficeSystemMeasurement" /> instance.</returns>
		public IOfficeSystemMeasurement CreateMeasurement(Side side, OfficeSystemMeasurementSubType subType)
		{
			return new OfficeSystemMeasurement(side, subType);
		}

		/// <summary>Creates an <see cref="IOfficeSystemClientInformation" />.</summary>
		/// <param name="subType">The <see cref="OfficeSystemClientInformation" />'s subtype.</param>
		/// <returns>Returns a new <see cref="IOfficeSystemClientInformation" /> instance.</returns>
		public IOfficeSystemClientInformation CreateClientInformation(
			OfficeSystemClientInformationSubType subType)
		{
			return new OfficeSystemClientInformation(subType);
		}

		/// <summary>Given an <see cref="IOfficeSystemItemRecord" />, returns a subclass of <see cref="IOfficeSystemItem" /> deserialized from the record.</summary>
		/// <param name="itemRecord">The <see cref="IOfficeSystemItemRecord" /> from which the returned <see cref="IOfficeSystemItem" /> will be deserialized.</param>
		/// <exception cref="SerializationException">Thrown if the type of the provided database record cannot be deserialized.</exception>
		public IOfficeSystemItem CreateItem(IOfficeSystemItemRecord itemRecord)
		{
			// Opposite-side record types map to the same class; the constructor derives the side
			// from the type.
			switch (itemRecord.Type)
			{
				case ProFit.OfficeSystem.Interface.ItemRecordType.HearingAid:
				case ProFit.OfficeSystem.Interface.ItemRecordType.HearingAidOppositeSide:
					return new OfficeSystemHearingAid(itemRecord);
				case ProFit.OfficeSystem.Interface.ItemRecordType.Fitting:
				case ProFit.OfficeSystem.Interface.ItemRecordType.FittingOppositeSide:
					return new OfficeSystemFitting(itemRecord);
				case ProFit.OfficeSystem.Interface.ItemRecordType.Journal:
					return new OfficeSystemJournal(itemRecord);
				case ProFit.OfficeSystem.Interface.ItemRecordType.Measurement:
				case ProFit.OfficeSystem.Interface.ItemRecordType.MeasurementOppositeSide:
					return new OfficeSystemMeasurement(itemRecord);
				case ProFit.OfficeSystem.Interface.ItemRecordType.ClientInformation:
					return new OfficeSystemClientInformation(itemRecord);
				default:
					// Unknown types throw; TryCreateItem catches and logs this instead.
					throw new SerializationException($"Unknown item record type: {itemRecord.Type}");
			}
		}

		/// <summary>Given an <see cref="IOfficeSystemItemRecord" />, attempts to return a subclass of <see cref="IOfficeSystemItem" /> deserialized from the record.</summary>
		/// <param name="itemRecord">The <see cref="IOfficeSystemItemRecord" /> from which the returned <see cref="IOfficeSystemItem" /> will be deserialized.</param>
		/// <returns>Returns <b>null</b>if the supplied item record is not recognized or could not be deserialized.</returns>
		public IOfficeSystemItem TryCreateItem(IOfficeSystemItemRecord itemRecord)
		{
			try
			{
				// Unrecognized records are logged at info level and return null without being
				// built.
				if (itemRecord.IsRecognizedFittingSessionItem())
				{
					return CreateItem(itemRecord);
				}
				IBasicLog logger = BasicLogManager.GetLogger(nameof(OfficeSystemItemFactory));
				logger.Info(
					$"Item subtype unrecognized (ID: {itemRecord.Id}, Type: {itemRecord.Type}, SubType: {itemRecord.DataHeader.SubType}, Session: {itemRecord.SessionTimestamp:O}).");
			}
			catch (SerializationException e)
			{
				BasicLogManager.GetLogger(nameof(OfficeSystemItemFactory)).Error(
					$"Failed to deserialize item (ID: {itemRecord.Id}, Type: {itemRecord.Type}, Session: {itemRecord.SessionTimestamp:O}).",
					e);
			}
			return null;
		}
	}
}
