using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.DataAccess.SQLite;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
	/// <summary>
	/// Reads the RIC receiver types a hearing aid configuration supports from the RIC_RECEIVER_TYPES
	/// column, the <see cref="AllowedRicReceiverTypes"/> bit field that the instrument configuration
	/// provider reads from the same column.
	/// </summary>
	public class SQLiteRicReceiverDataProvider : MelverexMasterSQLiteDataProviderBase, IRicReceiverDataProvider
	{
		private static readonly (AllowedRicReceiverTypes Flag, RicReceiverType ReceiverType)[] ReceiverTypeFlags =
		{
			(AllowedRicReceiverTypes.StockReceiver, RicReceiverType.Stock),
			(AllowedRicReceiverTypes.CustomReceiver, RicReceiverType.CustomAP),
			(AllowedRicReceiverTypes.CustomHealthableReceiver, RicReceiverType.CustomHealthable),
			(AllowedRicReceiverTypes.StockWithMicReceiver, RicReceiverType.StockWithMic)
		};

		[NeedsDependency]
		private readonly IMelverexMasterSQLiteConnectionProvider _connectionProvider;

		protected override IMelverexMasterSQLiteConnectionProvider MasterConnectionProvider => _connectionProvider;

		/// <summary>
		/// An unknown configuration gives an empty list.
		/// </summary>
		public IReadOnlyCollection<RicReceiverType> GetSupportedRicReceiverTypes(int hearingAidConfigurationId)
		{
			var bitField = ExecuteScalar<int>(@"
				SELECT RIC_RECEIVER_TYPES
				FROM HEARING_AID_CONFIGURATION
				WHERE AID_STORAGE_HEARING_AID_CONFIGURATION_ID = ?", hearingAidConfigurationId);
			return GetRicReceiverTypesFromDatabaseBitField(bitField);
		}

		/// <summary>
		/// The receiver types whose flags are set, in flag order; the open-fit flags (CtOpen,
		/// TotalOpenPC) name no receiver type and are skipped.
		/// </summary>
		public static IReadOnlyList<RicReceiverType> GetRicReceiverTypesFromDatabaseBitField(int bitField)
		{
			var flags = (AllowedRicReceiverTypes)bitField;
			return ReceiverTypeFlags.Where(pair => flags.HasFlag(pair.Flag)).Select(pair => pair.ReceiverType).ToList();
		}
	}
}
