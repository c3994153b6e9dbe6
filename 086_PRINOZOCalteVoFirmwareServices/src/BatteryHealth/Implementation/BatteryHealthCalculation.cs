using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.CalteVo.FirmwareServices.BatteryHealth.Implementation
{
    /// <summary>
    /// This class has the core logic to read and extract battery health log
    /// </summary>
    internal class BatteryHealthCalculation
    {
        /// <summary>
        /// Day slots are indexed from 1, so at most MAX_DAYS - 1 days can actually be stored.
        /// </summary>
        private const int MAX_DAYS = 200;
        /// <summary>
        /// Upper bound on the number of records. Logs with more records than this would overrun the
        /// per-record arrays.
        /// </summary>
        private const int MAX_LOG_COUNT = 960;
        /// <summary>
        /// A day is counted only if the gap between boot-count changes falls strictly between these
        /// record counts, that is 6 to 29 records.
        /// </summary>
        private const int MIN_DAY_HOURS = 5;
        private const int MAX_DAY_HOURS = 30;
        /// <summary>
        /// Fewer days than this gives no estimate, and the caller receives -1 instead.
        /// </summary>
        private const int MIN_DAYS = 4;
        private const int MIN_DAY_THRESHOLD2 = 1;

        private static readonly ICategorizedLogger _logger = Logger.Common().BindCategory();

        /// <summary>
        /// Estimate the battery health with the given battery log
        /// </summary>
        /// <param name="batteryLog">Battery log from Piccolo</param>
        /// <param name="batteryCharacteristics">Battery characteristics from HAP config needed for estimating battery health</param>
        /// <param name="Soc_Table">Soc_Table containing soc equivalent for a given voltage level set point</param>
        /// <param name="logIndexes">Log indexes loaded for a given battery log version</param>
        /// <param name="daysFoundInLog">Returns the total number of days found in the log</param>
        /// <param name="totalPeriodicLogCount">Returns the total number of periodic log count</param>
        /// <returns>Battery health value</returns>
        public static double EstimateBatteryCapacity(
            byte[] batteryLog,
            BatteryCharacteristics batteryCharacteristics,
            int[] Soc_Table,
            BatteryHealthLogIndexes logIndexes,
            out int daysFoundInLog,
            out int totalPeriodicLogCount
            )
        {
            // Normal drain, BLE drain and capacity are required. NFMI drain is optional and counts
            // as 0 when absent.
            if ((!batteryCharacteristics.NormalDrainInMilliAmps.HasValue)
                || (!batteryCharacteristics.BleStreamingDrainInMilliAmps.HasValue)
                || (!batteryCharacteristics.BatteryCapacityInMilliAmpHours.HasValue)
                )
            {
                throw new System.Data.DataException("This product does not have BatteryCharacteristics data filled in.");
            }

            // make a working copy so we don't disturb the read only one that came in...
            var log = new byte[batteryLog.Length];
            // Preprocessing reorders and strips the buffer in place, so it must work on a copy.
            System.Buffer.BlockCopy(batteryLog, 0, log, 0, batteryLog.Length);

            ushort Num_Records;
            short Record_Size;

            // preprocess the log for the particular format
            PreprocessBatteryLog(log, out Num_Records, out Record_Size);

            // add up the number of periodic records
            totalPeriodicLogCount = Get_Periodic_Log_Count(log, Num_Records, Record_Size, logIndexes);

            // Row 0 holds the start record index of each day and row 1 holds the end record index.
            // Column 0 is left unused.
            ushort[,] Day_Start_End = new ushort[2, MAX_DAYS];
            
            // Identify all the daily information in the raw log
            daysFoundInLog = Extract_Day_Info(log, logIndexes, Day_Start_End, Num_Records, Record_Size);

            // derive the battery health capacity
            return DeriveBatteryCapacity(log, batteryCharacteristics, Soc_Table, logIndexes, daysFoundInLog, Day_Start_End, Num_Records, Record_Size);
        }

        /// <summary>
        /// Calculates battery capacity
        /// </summary>
        /// <param name="batteryLog">Battery log from Piccolo</param>
        /// <param name="batteryCharacteristics">Battery characteristics needed for battery health estimation</param>
        /// <param name="Soc_Table">Soc_Table containing soc equivalent for a given voltage level set point</param>
        /// <param name="logIndexes">Log indexes loaded for a given battery log version</param>
        /// <param name="daysFoundInLog">Total number of days found in the log</param>
        /// <param name="Day_Start_End">Info containing the start and end of day kind of information</param>
        /// <param name="Num_Records">Total number of records in the raw log</param>
        /// <param name="Record_Size"> Size of each record</param>
        /// <returns>The battery health value</returns>
        private static double DeriveBatteryCapacity(
            byte[] batteryLog,
            BatteryCharacteristics batteryCharacteristics,
            int[] Soc_Table,
            BatteryHealthLogIndexes logIndexes,
            int daysFoundInLog,
            ushort[,] Day_Start_End, 
            ushort Num_Records, 
            short Record_Size)
        {
            if (daysFoundInLog < MIN_DAYS)
            {
                return -1;
            }

            // convert the battery power remaining record into State of Charge.
            var SoC_Record = new byte[MAX_LOG_COUNT];
            for (int ind = 0; ind < Num_Records; ind++)
            {
                // Voltage is big-endian across two bytes. For example, MSB 4 and LSB 210 give 4 ×
                // 256 + 210 = 1234.
                short voltage = (short)((batteryLog[ind * Record_Size + logIndexes.VHA_Index_MSB] * 256) + batteryLog[ind * Record_Size + logIndexes.VHA_Index_LSB]);
                SoC_Record[ind] = GetSocValue(voltage, Soc_Table);
            }

            var bateryHealthEstimates = new double[MAX_DAYS];
            double avgBatteryCapacity = 0.0;
            int daysUsed = 0;
            // Days run from 1 because Extract_Day_Info stores its first day at column 1.
            for (int dayCount = 1; dayCount <= daysFoundInLog; dayCount++)
            {
                short start_ind = (short)Day_Start_End[0, dayCount];
                short end_ind = (short)Day_Start_End[1, dayCount];

                // Calculate total NFMI time
                var NFMI_In_Day = Sum_Add(batteryLog, logIndexes.NFMI_Index, start_ind, end_ind, Record_Size);

                // Calculate total BLE time
                var BLE_In_Day = Sum_Add(batteryLog, logIndexes.BLE_Index, start_ind, end_ind, Record_Size);

                // Calculate total Normal time
                var Normal_In_Day = (end_ind - start_ind) - NFMI_In_Day - BLE_In_Day;

                // Calculate how much percentage battery has dropped today
                var percentage_charge_drop = SoC_Record[start_ind] - SoC_Record[end_ind];
                if (percentage_charge_drop == 0)
                {
                    continue;
                }

                // Estimate incremental battery health using charge drop values
                var NFMI_StreamingDrain = batteryCharacteristics.NfmiStreamingDrainInMilliAmps.HasValue ? batteryCharacteristics.NfmiStreamingDrainInMilliAmps.Value : 0;
                var charge_drop_in_mA = (batteryCharacteristics.NormalDrainInMilliAmps.Value * Normal_In_Day) + (batteryCharacteristics.BleStreamingDrainInMilliAmps.Value * BLE_In_Day) + (NFMI_StreamingDrain * NFMI_In_Day);
                // Example: 1 mA over 600 minutes with a capacity of 30 gives 100 × 600 / 30 =
                // 2000.
                var charge_drop_overall_in_percentage = 100 * (charge_drop_in_mA / batteryCharacteristics.BatteryCapacityInMilliAmpHours.Value);
                bateryHealthEstimates[dayCount] = charge_drop_overall_in_percentage / percentage_charge_drop;

                avgBatteryCapacity += bateryHealthEstimates[dayCount];
                daysUsed++;
            }

            if (daysUsed == 0)
            {
                return -1;
            }

            avgBatteryCapacity /= daysUsed;
            return avgBatteryCapacity;
        }

        /// <summary>
        /// Count the periodic records in the log
        /// </summary>
        /// <param name="Log">battery log</param>
        /// <param name="Num_Records">number of records in the log</param>
        /// <param name="Record_Size">size in bytes of a record in the log</param>
        /// <param name="logIndexes">Battery log indexes, including the offset in bytes to the record type byte</param>
        /// <returns>Periodic Record Count</returns>
        private static int Get_Periodic_Log_Count(byte[] Log, ushort Num_Records, short Record_Size, BatteryHealthLogIndexes logIndexes)
        {
            int Log_Count = 0;
            for (short ind = 0; ind < Num_Records; ind++)
            {
                // fetch top 2 most significant bits
                byte D7_6 = (byte)((Log[(ind * Record_Size) + logIndexes.Record_Index] & 0xC0) >> 6);
                if (D7_6 == 0) // significant bits are 2'b00
                {
                    Log_Count++;
                }
            }

            return Log_Count;
        }

        /// <summary>
        /// Calculate the sum in minutes between the start index and end index of the periodic updates in the battery log
        /// </summary>
        /// <param name="Log">Battery log</param>
        /// <param name="Log_Index">Byte offset in each log record to the timestamp byte</param>
        /// <param name="Start_Ind">Index of start of range of a day's updates in the battery log</param>
        /// <param name="End_Ind">Index of end of range of a day's updates in the battery log</param>
        /// <param name="Record_Size">Number of bytes per record in the battery log</param>
        /// <returns></returns>
        private static double Sum_Add(byte[] Log, short Log_Index, short Start_Ind, short End_Ind, short Record_Size)
        {
            int t = 0;
            // The end index is inclusive, so End_Ind itself is summed as well.
            for (int ind = Start_Ind; ind <= End_Ind; ind++)
            {
                // add minutes in each entry
                short t_Time = (short)(Log[ind * Record_Size + Log_Index]);

                t += (int)(t_Time);
            }

            // The byte sum is divided by 100. For example, entries 30 and 20 give 0.5.
            return (double)t / 100.0;
        }

        /// <summary>
        /// Interpolates the Soc value based on the voltage level value and its corresponding SoC value in the battery SoC table(imported from hap config).
        /// </summary>
        /// <param name="Voltage">Battery voltage voltage value in the battery log</param>
        /// <param name="Soc_Table">Battery SoC table imported from hap config</param>
        /// <returns>SoC value corresponding to get the voltage level in the battery log</returns>
        private static byte GetSocValue(short Voltage, int[] Soc_Table)
        {
            // The table is treated as ascending by voltage. Voltages at or below entry 1 read as 0
            // percent, and voltages above entry 99 read as 100 percent.
            if (Voltage <= Soc_Table[1]) return 0;
            if (Voltage > Soc_Table[99]) return 100;

            byte retVal = 100;
            // Walks down from entry 100 to the highest entry that does not exceed the voltage. The
            // bounds checks above make sure the loop stops by entry 1.
            for (; Voltage < Soc_Table[retVal]; retVal--) ;
            return retVal;
        }

        /// <summary>
        /// Extract day info
        /// </summary>
        /// <param name="Log">Battery log</param>
        /// <param name="logIndexes">Battery log indexes needed for extraction</param>
        /// <param name="Day_Start_End">Receives the start and end record indexes of each day found in the battery log</param>
        /// <param name="Num_Records">Number of records in the battery log</param>
        /// <param name="Record_Size">Byte size of each record in the battery log</param>
        /// <returns>Number of days found in the Day_Start_End structure</returns>
        private static ushort Extract_Day_Info(byte[] Log, BatteryHealthLogIndexes logIndexes, ushort[,] Day_Start_End, ushort Num_Records, short Record_Size)
        {
            ushort[] boot_count = new ushort[MAX_LOG_COUNT];
            ushort[] day_count = new ushort[MAX_LOG_COUNT];
            ushort[] timeIndex = new ushort[MAX_LOG_COUNT];

            // extract the boot counts from the log
            for (int ind = 0; ind < Num_Records; ind++)
            {
                // Only the low nibble is kept, so the boot counter wraps every 16. The ushort
                // difference below is nonzero whenever the counter changes, including at the wrap.
                boot_count[ind] = (ushort)(Log[ind * Record_Size + logIndexes.Boot_Index] & 0xF);
            }

            day_count[0] = 0;
            //Calculate diff between adjacent day counters
            for (int ind = 0; ind < Num_Records - 1; ind++)
            {
                day_count[ind + 1] = (ushort)(boot_count[ind + 1] - boot_count[ind]);
            }

            // find nonzero indices in day_count
            ushort numEvents = 0;
            // day_count[Num_Records - 1] is never scanned, so a change at the last record is not
            // recorded as an event.
            for (int ind = 0; ind < Num_Records - 1; ind++)
            {
                if (day_count[ind] != 0)
                {
                    timeIndex[numEvents] = (ushort)ind;
                    numEvents++;
                }
            }

            ushort numDays = 0;

            // Identify days
            for (int ind = 0; ind < (numEvents - 1); ind++)
            {
                ushort tmp_day_count = (ushort)(timeIndex[ind + 1] - timeIndex[ind]);

                // The numDays < MAX_DAYS guard stops the increment from writing one past the last
                // column.
                if ((tmp_day_count > MIN_DAY_HOURS) && (tmp_day_count < MAX_DAY_HOURS) && (numDays < MAX_DAYS))
                {
                    numDays++;
                    short t_start = (short)timeIndex[ind];
                    // The day ends one record before the next boot-count change.
                    short t_end = (short)(timeIndex[ind + 1] - 1);
                    Day_Start_End[0, numDays] = (ushort)t_start;
                    Day_Start_End[1, numDays] = (ushort)t_end;
                }
            }

            // manipulate up the found days if needed
            if ((short)(Day_Start_End[1, numDays] - Day_Start_End[0, numDays]) < 0)
            {
                numDays--;
            }

            return numDays;
        }

        /// <summary>
        /// Another extract day info function Experimental functions
        /// </summary>
        /// <param name="Log">Battery log</param>
        /// <param name="logIndexes">Battery log indexes needed for extraction</param>
        /// <param name="Day_Start_End">Info containing the start and end of day kind of information</param>
        /// <param name="Num_Records">Number of records in the battery log</param>
        /// <param name="Record_Size">Byte size of each record in the battery log</param>
        /// <returns>Number of days found in the Day_Start_End structure</returns>
        private static ushort Extract_Day_Info_modified(byte[] Log, BatteryHealthLogIndexes logIndexes, ushort[,] Day_Start_End, ushort Num_Records, short Record_Size)
        {
            byte[] dump = new byte[MAX_LOG_COUNT];
            byte[] diffOp = new byte[MAX_LOG_COUNT];
            ushort[] timeIndex = new ushort[MAX_LOG_COUNT];

            short numboots;
            short count1;
            short count2;

            // fetch the most significant 2 bits in the log at the record index
            short numMinutes = 0;
            for (short wcnt = 0; wcnt < Num_Records; wcnt++)
            {
                byte D7_6 = (byte)((Log[wcnt * Record_Size + logIndexes.Record_Index] & 0xC0) >> 6);
                if (D7_6 == 0)
                {
                    dump[wcnt] = 1;
                    numMinutes++;
                }
                else
                {
                    dump[wcnt] = 0;
                }
            }

            // Diff
            Diff(dump, diffOp, Num_Records);

            // Find
            Find(diffOp, timeIndex, out count1);
            // A log that starts inside a periodic run gets a synthetic transition at index 0, so
            // that start and end transitions pair up.
            if (dump[0] == 1)
            {
                for (short i = 0; i < count1; i++)
                {
                    timeIndex[count1 - i] = timeIndex[count1 - i - 1];
                }
                timeIndex[0] = 0;
                count1++;
            }

            // Transitions are read in pairs of start and end, so an odd leftover transition is
            // dropped.
            numboots = (short)(count1 / 2);

            // Extract "day" info 
            short p = 0;
            ushort numDays = 0;
            if (numboots > 0)
            {
                for (short i = 0; i < numboots - 1; i++)
                {
                    count1 = (short)(timeIndex[p] + 1);
                    p++;

                    count2 = (short)timeIndex[p];
                    p++;

                    if ((count2 - count1) > MIN_DAY_THRESHOLD2)
                    {
                        numDays++;
                        Day_Start_End[0, numDays] = (ushort)count1;
                        Day_Start_End[1, numDays] = (ushort)count2;
                    }
                }
            }
            return numDays;
        }

        /// <summary>
        /// Preprocess the log to emit processed battery log with RecordSize and NumRecordSize information
        /// </summary>
        /// <param name="log">Battery log read from Piccolo</param>
        /// <param name="NumRecords">Number of preprocessed records</param>
        /// <param name="RecordSize">Byte size of each record</param>
        /// <remarks>
        /// Different versions of Piccolo produce different battery logs in terms of:
        /// - Log size 
        /// - Record structure (size of each record)
        /// - Number of rows and records
        /// - AFS header and tail indices
        /// All this information is abstracted to the caller by preprocessing the battery log
        /// </remarks>
        private static void PreprocessBatteryLog(byte[] log, out ushort NumRecords, out short RecordSize)
        {
            var bytes = log.Length;
            // An 11544-byte log is 30 rows of 384 bytes plus one trailing 12-byte record.
            // Stripping the row headers leaves 30 × 372 + 12 = 11172 bytes.
            if (bytes == 11544)
            {
                RecordSize = 12;
                _logger.Info("Detected Blaine (or later) battery log");
                strip_out_row_header(log);
                bytes = 11172;
            }
            else if (bytes == 2712)
            {
                RecordSize = 12;
                _logger.Info("Detected YST/Zurich/Afton battery log");
            }
            else
            {
                RecordSize = 10;
                _logger.Info("Defaulting to G23 battery log");
            }

            // For a 2712-byte log this gives 226 records, and for a stripped log 931 records. Any
            // other size is treated as 10-byte records.
            short numRecords = (short)(bytes / RecordSize);
            short afs_head = -1;
            short afs_tail = -1;

            for (short i = 0; i < numRecords; i++)
            {
                int recordSum = 0;
                for (short j = 0; j < RecordSize; j++)
                {
                    recordSum += log[i * RecordSize + j];
                }
                // A marker record is one whose bytes all equal 136 (head) or 119 (tail). If
                // several records match, the last one found wins.
                if (recordSum == RecordSize * 136)
                {
                    afs_head = i;
                }
                if (recordSum == RecordSize * 119)
                {
                    afs_tail = i;
                }
            }

            if (afs_head < 0)
            {
                _logger.Error("Invalid log - AFS head not found");
                throw new System.IO.InvalidDataException("Invalid log - AFS head not found");
            }
            if (afs_tail < 0)
            {
                _logger.Error("Invalid log - AFS tail not found");
                throw new System.IO.InvalidDataException("Invalid log - AFS tail not found");
            }

            var tempArray = new byte[bytes];
            short index = afs_tail;
            short numRowsOfDataFound = 0;
            // The log is a ring buffer. Copying starts just after the tail and wraps around, so
            // the output runs oldest first up to the record before the head.
            for (short i = 0; i < numRecords; i++)
            {
                index++;
                numRowsOfDataFound++;
                if (index >= numRecords)
                {
                    index = 0;
                }

                if (index == afs_head)
                {
                    // numRowsOfDataFound already counts the head record, so 1 is subtracted to
                    // leave only the data records copied before it.
                    numRecords = (short)(numRowsOfDataFound - 1);
                    break;
                }

                System.Array.Copy(log, index * RecordSize, tempArray, i * RecordSize, RecordSize);
            }

            // Only the reordered data is written back. Bytes past numRecords * RecordSize keep
            // their old contents.
            System.Array.Copy(tempArray, log, numRecords * RecordSize);

            NumRecords = (ushort)numRecords;
        }

        /// <summary>
        /// This function removes the row headers in a Blaine battery log
        /// </summary>
        /// <param name="buffer">Buffer containing battery log</param>
        private static void strip_out_row_header(byte[] buffer)
        {
            // drops the header of each of the 30 rows by copying each row in place as we go along...
            int src = 12;
            int dest = 0;
            for (int i = 0; i < 30; i++)
            {
                // Each row is a 12-byte header followed by 31 records of 12 bytes. The source
                // advances by 384 bytes and the destination by 372.
                System.Buffer.BlockCopy(buffer, src, buffer, dest, 31 * 12);
                src += 384;
                dest += 372;
            }

            // copy the trailing record
            System.Buffer.BlockCopy(buffer, src, buffer, dest, 12);
        }

        /// <summary>
        /// This utility function takes the input log and outputs the singled difference row in diffOp
        /// </summary>
        /// <param name="log">Battery log</param>
        /// <param name="diffOp">single differenced log</param>
        /// <param name="Num_Records">number of rows in the log</param>
        private static void Diff(byte[] log, byte[] diffOp, int Num_Records)
        {
            // memset diffOp to 0
            for (int m = 0; m < Num_Records; m++)
            {
                diffOp[m] = 0;
            }

            // get the diff 
            for (int j = 1; j < Num_Records; j++)
            {
                // Bytes wrap on subtraction, so a fall from 1 to 0 is stored as 255. Both rises
                // and falls are therefore nonzero.
                diffOp[j - 1] = (byte)(log[j] - log[j - 1]);
            }
        }

        /// <summary>
        /// This function extracts the timeindex of indices of the sign change of the diffOp from the diff function
        /// </summary>
        /// <param name="log">diffOp from Diff function above</param>
        /// <param name="timeIndex">Extracts indices of sign change from 0 to 1 </param>
        /// <param name="numEvents">number of 0-1 swithches</param>
        private static void Find(byte[] log, ushort[] timeIndex, out short numEvents)
        {
            short count = 0;
            // Scans the whole buffer, not just Num_Records entries. This relies on Diff having
            // zeroed only the used range of a freshly allocated buffer.
            for (short j = 0; j < log.Length; j++)
            {
                if (log[j] != 0)
                {
                    timeIndex[count] = (ushort)j;
                    count++;
                }
            }

            numEvents = count;
        }
    }
}
