/*
 * Describes a receiver by its RIC receiver type plus integer output and gain values.
 */
using PRINOZO.Common.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class ReceiverInfo
    {
        public RICReceiverType ReceiverType { get; set; }
        public int Output { get; set; }
        public int Gain { get; set; }
    }
}
