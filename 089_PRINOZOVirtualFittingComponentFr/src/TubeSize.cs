/*
 * Defines a string-backed enumeration of tube sizes, in which each shared instance carries its own
 * property name as its value. It also maps a BTE connector to a default tube size: earhook
 * connectors get the thick tube, the thin-tube connector gets the medium thin tube, and any other
 * connector throws.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class TubeSize : StringEnumerationBase<TubeSize>
    {
        public TubeSize()
        {

        }

        public TubeSize(string tubeSize) : base(tubeSize)
        {
        }

        #region Static Factory Members

        public static TubeSize ThickTube13 { get; } = new TubeSize("ThickTube13");

        public static TubeSize ThinTubeExtraShort0And1 { get; } = new TubeSize("ThinTubeExtraShort0And1");

        public static TubeSize ThinTubeShort2 { get; } = new TubeSize("ThinTubeShort2");

        public static TubeSize ThinTubeMedium3 { get; } = new TubeSize("ThinTubeMedium3");

        public static TubeSize ThinTubeDeepMedium3Plus { get; } = new TubeSize("ThinTubeDeepMedium3Plus");

        public static TubeSize ThinTubeLong4 { get; } = new TubeSize("ThinTubeLong4");

        public static TubeSize ThinTubeDeepLong4Plus { get; } = new TubeSize("ThinTubeDeepLong4Plus");

        public static TubeSize ThinTubeExtraLong5 { get; } = new TubeSize("ThinTubeExtraLong5");

        public static TubeSize ThinTubeDeepExtraLong5Plus { get; } = new TubeSize("ThinTubeDeepExtraLong5Plus");

        public static TubeSize GetDefaultTubeSizeGivenConnectorType(BteConnector bteConnector)
        {
            // The null check runs before IsEarhook is called on the connector.
            bteConnector.ThrowIfNull(nameof(bteConnector));

            // The earhook test comes first, so any earhook connector gets ThickTube13 before the
            // thin-tube comparison runs.
            if (bteConnector.IsEarhook())
                return ThickTube13;
            
            if (bteConnector == BteConnector.ThinTube)
                return ThinTubeMedium3;

            // Any connector that is neither an earhook nor ThinTube ends here, and its Name
            // appears in the exception message.
            throw new NotImplementedException($"BTE connector: {bteConnector.Name} not supported.");
        }

        #endregion
    }
}
