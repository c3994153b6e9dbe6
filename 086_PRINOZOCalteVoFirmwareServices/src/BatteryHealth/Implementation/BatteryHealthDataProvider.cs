using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.CalteVo.FirmwareServices.BatteryHealth.Implementation
{
    /// <summary>
    /// This class provides supporting data for battery health calculations
    /// </summary>
    internal static class BatteryHealthDataProvider
    {
        private static readonly System.Version _version_3_0 = new System.Version(3, 0);

        /// <summary>
        /// Fills the battery log indexes with its correct values depending on the battery log version
        /// </summary>
        /// <param name="batteryLogVersion">Battery log version which was read from the device</param>
        /// <returns></returns>
        public static BatteryHealthLogIndexes FillLogIndexes(Version batteryLogVersion)
        {
            BatteryHealthLogIndexes logIndexes = new BatteryHealthLogIndexes();
            logIndexes.VHA_Index_MSB = 0;
            logIndexes.VHA_Index_LSB = 1;
            // Logs before version 3.0 use the 10-byte record layout and later logs use the 12-byte
            // layout. The voltage bytes are at offsets 0 and 1 in both.
            if (batteryLogVersion < _version_3_0)
            {
                logIndexes.BLE_Index = 3;
                logIndexes.NFMI_Index = 4;
                logIndexes.Boot_Index = 6;
                logIndexes.Record_Index = 7;
            }
            else
            {
                logIndexes.BLE_Index = 4;
                logIndexes.NFMI_Index = 5;
                logIndexes.Boot_Index = 8;
                logIndexes.Record_Index = 9;
            }

            return logIndexes;
        }

        /// <summary>
        /// Gets the state onf charge table for a given product with the given key.
        /// </summary>
        /// <param name="key">Key that identifies the product.</param>
        /// <returns></returns>
        public static int[] GetStateOfChargeTable(string key)
        {
            // Each table has 101 entries, where the entry at index n is the voltage for n percent
            // charge, from 0 to 100. This is the layout GetSocValue expects.
            switch (key)
            {
                case "Varta_Accu60And90":
                    return new int[] {
                            1162, 1163, 1165, 1167, 1169, 1171, 1172, 1174,
                            1175, 1177, 1179, 1181, 1182, 1183, 1184, 1186,
                            1186, 1187, 1188, 1189, 1191, 1191, 1191, 1192,
                            1193, 1194, 1195, 1196, 1197, 1197, 1197, 1198,
                            1199, 1199, 1200, 1202, 1203, 1205, 1206, 1207,
                            1209, 1211, 1212, 1215, 1217, 1218, 1220, 1223,
                            1227, 1230, 1232, 1236, 1239, 1242, 1244, 1246,
                            1249, 1251, 1254, 1257, 1260, 1263, 1266, 1267,
                            1270, 1273, 1276, 1278, 1280, 1283, 1286, 1288,
                            1288, 1292, 1296, 1299, 1302, 1305, 1308, 1310,
                            1313, 1316, 1319, 1321, 1324, 1328, 1331, 1334,
                            1337, 1340, 1343, 1347, 1351, 1354, 1358, 1362,
                            1366, 1371, 1375, 1381, 1388
                        };

                case "Zenipower_Z22A":
                    return new int[] {
                        1133, 1148, 1163, 1178, 1192, 1196, 1200, 1203,
                        1207, 1208, 1209, 1210, 1211, 1213, 1215, 1217,
                        1219, 1220, 1221, 1222, 1223, 1224, 1225, 1226,
                        1228, 1229, 1231, 1233, 1234, 1235, 1236, 1237,
                        1237, 1239, 1240, 1241, 1242, 1243, 1243, 1244,
                        1244, 1246, 1247, 1249, 1250, 1251, 1251, 1252,
                        1253, 1254, 1255, 1257, 1258, 1259, 1260, 1261,
                        1262, 1263, 1264, 1265, 1266, 1268, 1271, 1273,
                        1275, 1279, 1283, 1286, 1290, 1293, 1295, 1298,
                        1301, 1303, 1305, 1307, 1309, 1311, 1314, 1317,
                        1319, 1322, 1324, 1326, 1328, 1331, 1334, 1337,
                        1340, 1342, 1344, 1346, 1348, 1351, 1354, 1357,
                        1359, 1363, 1367, 1370, 1374
                    };
                default:
                    // An unknown key fails here instead of returning a default table.
                    throw new System.NotImplementedException("Cannot find StateOfCharge table for key:  " + key);
            }
        }
    }

    /// <summary>
    /// The struct entails battery log indexes which are different for each version of the battery log read from the product
    /// </summary>
    internal struct BatteryHealthLogIndexes
    {
        /// <summary>
        /// Each value is a byte offset within a single record, not an index into the whole log.
        /// </summary>
        public short VHA_Index_MSB { get; set; }
        public short VHA_Index_LSB { get; set; }
        public short NFMI_Index { get; set; }
        public short BLE_Index { get; set; }
        public short Boot_Index { get; set; }
        public short Record_Index { get; set; }
    }
}
