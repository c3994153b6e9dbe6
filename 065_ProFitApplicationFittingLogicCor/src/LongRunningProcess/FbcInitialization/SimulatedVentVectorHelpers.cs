/*
 * Picks the dictionary that a simulated vent vector comes from for a product and shell, then reads
 * the vector for that dictionary from the chosen acoustic options. The result of
 * LookupVentDictionary selects the branch in LookupVentVector. A null result means no dictionary
 * applies, and callers must handle it themselves because LookupVentVector takes a non-nullable
 * source.
 */
using PRINOZO.Fitting.Services.VentRecommendation;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using System;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public static class SimulatedVentVectorHelpers
    {
        public static VentOutDictionarySource? LookupVentDictionary(ProductType productType, ShellCode shellCode)
        {
            // Shell codes are tested before product type, so a Bte440 or Bte442 shell decides the
            // dictionary even when the product is Ric.
            if (shellCode == ShellCode.Bte440)
            {
                return VentOutDictionarySource.CoreI;
            }

            if (shellCode == ShellCode.Bte442)
            {
                return VentOutDictionarySource.StockCic;
            }

            if (productType == ProductType.Ric)
            {
                return VentOutDictionarySource.Custom;
            }

            return null;
        }

        public static int LookupVentVector(VentOutDictionarySource dictSource, IAcousticOptionsFeature acousticOptions)
        {
            if (acousticOptions == null)
            {
                // Missing acoustic options give a vector of 0 instead of an exception.
                return 0;
            }

            if (dictSource == VentOutDictionarySource.CoreI)
            {
                return (int)VentVector.LookupVentVectorRic(
                    acousticOptions.Earbud.GetEarbud(),
                    acousticOptions.ModelingVent.GetModelingVent(),
                    acousticOptions.Earpiece.GetEarpiece(ShellCode.Bte440),
                    acousticOptions.RicReceiverType.GetRicReceiverType());
            }

            if (dictSource == VentOutDictionarySource.StockCic)
            {
                return (int)VentVector.LookupVentVectorStockCic(acousticOptions.Earbud.GetEarbud());
            }

            if (dictSource == VentOutDictionarySource.Custom)
            {
                return (int)VentVector.LookupVentVectorCustom(acousticOptions.ModelingVent.GetModelingVent());
            }

            // Any dictionary value without a branch above is rejected.
            throw new ArgumentOutOfRangeException(nameof(dictSource));
        }
    }
}
