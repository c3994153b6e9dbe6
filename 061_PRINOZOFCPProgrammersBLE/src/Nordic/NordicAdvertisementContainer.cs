/*
 * Collects advertising reports for one BLE device as they arrive and later merges them into a
 * single dictionary keyed by data type. Reports are queued through a concurrent queue and the RSSI
 * sits behind a lock, so scan callbacks can update the device while another thread reads it.
 * Merging drains the queue, so every queued report shows up in only one merged result.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    internal class NordicAdvertisementContainer
    {
        /// <summary>
        /// Without an identity, KnownIdentity stays null.
        /// </summary>
        public NordicAdvertisementContainer():this(null)
        {

        }

        /// <summary>
        /// Each item is one report; reports stay separate here until merging combines them.
        /// </summary>
        readonly ConcurrentQueue<IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>>> _receivedAdvertisementData = new ConcurrentQueue<IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>>>();

        /// <summary>
        /// Guards _latestRSSI so reads and writes from different threads see whole values.
        /// </summary>
        readonly object _rssiLock = new object();

        int _latestRSSI;

        public NordicAdvertisementContainer(IBleDeviceIdentity identity)
        {
            KnownIdentity = identity;
        }

        public bool Connectable { get; set; }

        public bool Scannable { get; set; }

        public IBleDeviceIdentity KnownIdentity { get; }

        public int LatestRSSI
        {
            get
            {
                lock (_rssiLock)
                {
                    return _latestRSSI;
                }
            }
            set
            {
                lock (_rssiLock)
                {
                    _latestRSSI = value;
                }
            }
        }
        public void EnqueueAdvertisementData(IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> adData)
        {
            _receivedAdvertisementData.Enqueue(adData);
        }

        /// <summary>
        /// Drains the queue and appends each report's entries under its data type in dequeue order;
        /// e.g. two reports each holding one name entry give one key with a two-item list. The
        /// queue is emptied, so a second call only returns reports queued after the first, and an
        /// empty queue gives an empty dictionary.
        /// </summary>
        public IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> ConvertAdvertisingDataToReadonlyDictionary()
        {
            // The capacity is sized from the number of queued reports, which is only an estimate
            // since more may arrive during the loop.
            var tmpAdData = new Dictionary<AdvertisingDataType, List<IBleAdvertisingData>>(_receivedAdvertisementData.Count);
            while (_receivedAdvertisementData.TryDequeue(out var data))
            {
                foreach (var entry in data)
                {
                    if (!tmpAdData.TryGetValue(entry.Key, out var value))
                    {
                        value = new List<IBleAdvertisingData>(entry.Value.Count);
                        tmpAdData.Add(entry.Key, value);
                    }

                    value.AddRange(entry.Value);
                }
            }


            // The lists are re-wrapped into a dictionary of IReadOnlyList values to match the
            // return type.
            var result = new Dictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>>();

            foreach (var entry in tmpAdData)
            {
                result.Add(entry.Key, entry.Value);
            }

            return result;
        }
    }
}
