/*
 * Pairs a CCCD value with the callback that receives characteristic notifications; it holds data
 * only.
 */
using System;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class GATTNotificationConfig
    {
        #region Public Properties
        public CCCDValues Value { get; set; }

        public Action<ICharacteristicNotification> Reporter { get; set; }
        #endregion
    }
}
