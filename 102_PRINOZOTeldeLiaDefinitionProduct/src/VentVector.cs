/*
 * Translates in both directions between vent vector enum values and the acoustic options they
 * encode. Both RIC directions read the one RicConfigurations table, so editing a row changes the
 * forward and reverse lookups together. The stock CIC and custom mappings are instead written out
 * as if chains in each direction. LookupAcousticConfigurationForShellCode picks the table by shell
 * code and decodes RIC indexes through the same RIC lookups. The reverse RIC and stock CIC lookups
 * throw on inputs they cannot map, the custom one never throws, and the shell-code decode falls
 * back to unknown options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    /// <summary>
    /// Converts between vent vectors and the acoustic options (earbud, modeling vent, RIC receiver,
    /// earpiece) they stand for, as each vector's name states them: earbud vectors are stock
    /// receivers with an earbud, earmold vectors stock receivers with a RIC earmold, AP vectors
    /// custom AP receivers with their earmold.
    /// </summary>
    public static class VentVector
    {
        /// <summary>
        /// Each earpiece is matched on different fields: earbud rows are unique by Earbud, while
        /// earmold and AP rows are unique by vent and receiver type. A new row that repeats those
        /// fields for its earpiece makes the reverse lookup return whichever row the scan meets
        /// first.
        /// </summary>
        private static readonly Dictionary<VentVectorRic, (Earbud Earbud, ModelingVent ModelingVent, RicReceiverType RicReceiverType, Earpiece Earpiece)> RicConfigurations =
            new Dictionary<VentVectorRic, (Earbud, ModelingVent, RicReceiverType, Earpiece)>
            {
                { VentVectorRic.EarbudOpen, (Earbud.Open, ModelingVent.Open, RicReceiverType.Stock, Earpiece.Earbud) },
                { VentVectorRic.EarbudOccluded, (Earbud.Occluded, ModelingVent.Occluded, RicReceiverType.Stock, Earpiece.Earbud) },
                { VentVectorRic.EarbudPower, (Earbud.Power, ModelingVent.Occluded, RicReceiverType.Stock, Earpiece.Earbud) },
                { VentVectorRic.EarmoldLargeVent, (Earbud.Unknown, ModelingVent.Large, RicReceiverType.Stock, Earpiece.RicEarmold) },
                { VentVectorRic.EarmoldMediumVent, (Earbud.Unknown, ModelingVent.Medium, RicReceiverType.Stock, Earpiece.RicEarmold) },
                { VentVectorRic.EarmoldSmallVent, (Earbud.Unknown, ModelingVent.Small, RicReceiverType.Stock, Earpiece.RicEarmold) },
                { VentVectorRic.ApLargeVent, (Earbud.Unknown, ModelingVent.Large, RicReceiverType.CustomAP, Earpiece.CustomAPEarmold) },
                { VentVectorRic.ApMediumVent, (Earbud.Unknown, ModelingVent.Medium, RicReceiverType.CustomAP, Earpiece.CustomAPEarmold) },
                { VentVectorRic.ApSmallVent, (Earbud.Unknown, ModelingVent.Small, RicReceiverType.CustomAP, Earpiece.CustomAPEarmold) },
                { VentVectorRic.NoVent, (Earbud.Unknown, ModelingVent.Occluded, RicReceiverType.CustomAP, Earpiece.CustomAPEarmold) },
            };

        /// <summary>
        /// A value missing from the table, such as an undefined integer cast to the enum, makes the
        /// dictionary indexer throw KeyNotFoundException; the earpiece is left out here and read
        /// through LookupRicEarpiece.
        /// </summary>
        public static (Earbud earbud, ModelingVent modelingVent, RicReceiverType ricReceiverType) LookupAcousticConfigurationRic(VentVectorRic ventVector)
        {
            var configuration = RicConfigurations[ventVector];
            return (configuration.Earbud, configuration.ModelingVent, configuration.RicReceiverType);
        }

        /// <summary>
        /// Reads the same table with the same KeyNotFoundException behaviour as
        /// LookupAcousticConfigurationRic.
        /// </summary>
        public static Earpiece LookupRicEarpiece(VentVectorRic ventVector)
        {
            return RicConfigurations[ventVector].Earpiece;
        }

        /// <summary>
        /// An earbud earpiece is matched by its earbud alone, an earmold by its vent and receiver.
        /// </summary>
        public static VentVectorRic LookupVentVectorRic(Earbud earbud, ModelingVent modelingVent, Earpiece earpiece, RicReceiverType ricReceiverType)
        {
            // Example: (Power, any vent, Earbud, any receiver) matches EarbudPower because vent
            // and receiver are ignored, and (Unknown, Medium, RicEarmold, Stock) matches
            // EarmoldMediumVent because the earbud is ignored. The nullable cast lets
            // FirstOrDefault return null instead of the enum's zero value when nothing matches.
            var match = RicConfigurations.Where(c => c.Value.Earpiece == earpiece
                    && (earpiece == Earpiece.Earbud
                        ? c.Value.Earbud == earbud
                        : c.Value.ModelingVent == modelingVent && c.Value.RicReceiverType == ricReceiverType))
                .Select(c => (VentVectorRic?)c.Key)
                .FirstOrDefault();
            // Throws when nothing matches, for example a CustomAPEarmold with a Stock receiver;
            // the reported parameter is earpiece whichever argument caused the miss.
            return match ?? throw new ArgumentOutOfRangeException(nameof(earpiece),
                $"No RIC vent vector for {earbud}, {modelingVent}, {earpiece}, {ricReceiverType}");
        }

        /// <summary>
        /// Only the Open, Power and Occluded earbuds map; Unknown and every other earbud throw.
        /// </summary>
        public static VentVectorStockCic LookupVentVectorStockCic(Earbud earbud)
        {
            if (earbud == Earbud.Open)
            {
                return VentVectorStockCic.Open;
            }

            if (earbud == Earbud.Power)
            {
                return VentVectorStockCic.Power;
            }

            if (earbud == Earbud.Occluded)
            {
                return VentVectorStockCic.Occluded;
            }

            throw new ArgumentOutOfRangeException(nameof(earbud), $"No stock CIC vent vector for {earbud}");
        }

        /// <summary>
        /// Never throws: anything other than Small, Medium, Large or Open, including Unknown, falls
        /// through to Occluded.
        /// </summary>
        public static VentVectorCustom LookupVentVectorCustom(ModelingVent modelingVent)
        {
            if (modelingVent == ModelingVent.Small)
            {
                return VentVectorCustom.SmallVent;
            }

            if (modelingVent == ModelingVent.Medium)
            {
                return VentVectorCustom.MediumVent;
            }

            // Open has no custom vector of its own and is folded into LargeVent, so decoding
            // LargeVent through the shell-code lookup gives Large, not Open.
            if (modelingVent == ModelingVent.Large || modelingVent == ModelingVent.Open)
            {
                return VentVectorCustom.LargeVent;
            }

            return VentVectorCustom.Occluded;
        }

        /// <summary>
        /// The BTE vent vectors: no file of this source names them (BTE styles are not fitted here),
        /// so this refuses every lookup.
        /// </summary>
        public static Enum LookupVentVectorBte(BteConnector bteConnector, Earpiece earpiece, ModelingVent modelingVent, Earbud earbud)
        {
            throw new NotSupportedException($"No BTE vent vector is known for {bteConnector}, {earpiece}, {modelingVent}, {earbud}.");
        }

        /// <summary>
        /// Reads a vent vector index (as the instrument stores it) by the table of the shell code:
        /// RIC, stock CIC, or custom. Any other shell code or index gives unknown options.
        /// </summary>
        public static void LookupAcousticConfigurationForShellCode(int ventVectorIndex, ShellCode shellCode, out ModelingVent modelingVent,
            out Earbud earbud, out RicReceiverType ricReceiverType, out Earpiece earpiece)
        {
            // Setting the unknown values first means every path, including an undefined index or
            // an unlisted shell code, leaves all four outputs assigned; for earpiece, null stands
            // for unknown.
            modelingVent = ModelingVent.Unknown;
            earbud = Earbud.Unknown;
            ricReceiverType = RicReceiverType.Unknown;
            earpiece = null;

            // Enum.IsDefined guards each cast, so an index outside the enum never reaches the
            // dictionary indexer. Example: RIC with the index of EarbudPower gives Power,
            // Occluded, Stock and an Earbud earpiece.
            if (shellCode == ShellCode.RIC && Enum.IsDefined(typeof(VentVectorRic), ventVectorIndex))
            {
                var ric = (VentVectorRic)ventVectorIndex;
                (earbud, modelingVent, ricReceiverType) = LookupAcousticConfigurationRic(ric);
                earpiece = LookupRicEarpiece(ric);
            }
            else if (shellCode == ShellCode.CICStock && Enum.IsDefined(typeof(VentVectorStockCic), ventVectorIndex))
            {
                var stock = (VentVectorStockCic)ventVectorIndex;
                // This is the reverse of LookupVentVectorStockCic: Open and Power map back
                // directly and every other defined value maps to Occluded, while vent and receiver
                // type stay Unknown.
                earbud = stock == VentVectorStockCic.Open ? Earbud.Open : stock == VentVectorStockCic.Power ? Earbud.Power : Earbud.Occluded;
                earpiece = Earpiece.Earbud;
            }
            else if (shellCode != ShellCode.Unknown && shellCode.ToProductType() == ProductType.Custom && Enum.IsDefined(typeof(VentVectorCustom), ventVectorIndex))
            {
                var custom = (VentVectorCustom)ventVectorIndex;
                modelingVent = custom == VentVectorCustom.SmallVent ? ModelingVent.Small
                    : custom == VentVectorCustom.MediumVent ? ModelingVent.Medium
                    : custom == VentVectorCustom.LargeVent ? ModelingVent.Large
                    : ModelingVent.Occluded;
            }
        }
    }
}
