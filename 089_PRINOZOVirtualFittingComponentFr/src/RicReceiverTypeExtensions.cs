/*
 * Sorts receiver types into a custom earmold family and a stock earmold family. Each check
 * compares against two shared instances with ==, so Unknown belongs to neither family and both
 * methods return false for it.
 */
namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public static class RicReceiverTypeExtensions
    {
        public static bool IsCustomEarmold(this RicReceiverType ricReceiverType)
        {
            return ricReceiverType == RicReceiverType.CustomAP ||
                ricReceiverType == RicReceiverType.CustomHealthable;
        }

        public static bool IsStockEarmold(this RicReceiverType ricReceiverType)
        {
            return ricReceiverType == RicReceiverType.Stock ||
                ricReceiverType == RicReceiverType.StockWithMic;
        }
    }
}
