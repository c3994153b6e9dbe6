/*
 * Reads the current positions of a hearing aid's acoustic option adjustments and falls back to a
 * fixed default when an adjustment is absent. It can also snapshot six of those positions and
 * restore them later. The single-value getters use null propagation, so a missing adjustment gives
 * a default instead of throwing. Only the earpiece default depends on extra input, a shell code,
 * and an unmapped shell code throws. CaptureCurrentChoices and ApplyAcousticOptionChoices form a
 * pair: the snapshot holds nullable positions, and applying it writes back only the non-null ones,
 * and only to adjustments that exist.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions;

public static class AcousticOptionsFeatureExtensions
{
    public static Earbud GetEarbud(this IAdjustment<Earbud> earbudAdjustment) => earbudAdjustment?.Position ?? Earbud.Unknown;
    public static ModelingVent GetModelingVent(this IAdjustment<ModelingVent> modelingVentAdjustment) => modelingVentAdjustment?.Position ?? ModelingVent.Unknown;
    /// <summary>
    /// Delegates to the adjustment overload, so a feature whose BteConnector adjustment is null
    /// yields AdultEarhook.
    /// </summary>
    public static BteConnector GetBteConnector(this IAcousticOptionsFeature acousticOptionsFeature) => GetBteConnector(acousticOptionsFeature.BteConnector);
    /// <summary>
    /// Unlike the Unknown fallbacks above, a missing connector adjustment defaults to AdultEarhook.
    /// </summary>
    public static BteConnector GetBteConnector(this IAdjustment<BteConnector> bteConnectorAdjustment) => bteConnectorAdjustment?.Position ?? BteConnector.AdultEarhook;

    /// <summary>
    /// An existing adjustment always wins, whatever the shell code. Only when it is null is the
    /// earpiece inferred: for example, OpenFitRing gives Earbud and Earpiece460 gives RicEarmold.
    /// </summary>
    public static Earpiece GetEarpiece(this IAdjustment<Earpiece> earpieceAdjustment, ShellCode shellCode)
    {
        if (earpieceAdjustment != null)
        {
            return earpieceAdjustment.Position;
        }

        return shellCode switch
        {
            ShellCode.Evolent => Earpiece.Earmold,
            ShellCode.EvolentPlus100Solid => Earpiece.Earmold,
            ShellCode.EvolentPlus100CanalPlugged => Earpiece.Earmold,
            ShellCode.Earpiece460 => Earpiece.RicEarmold,
            ShellCode.Evolent100Hd => Earpiece.Earmold,
            ShellCode.OpenFitRing => Earpiece.Earbud,
            ShellCode.OpenFitEmbossed => Earpiece.RicEarmold,
            _ => throw new ArgumentOutOfRangeException(nameof(shellCode))
        };
    }

    public static RicReceiverType GetRicReceiverType(this IAdjustment<RicReceiverType> ricRecieverTypeAdjustment) => ricRecieverTypeAdjustment?.Position ?? RicReceiverType.Unknown;

    /// <summary>
    /// Throws on a null hearing aid, but a null component from GetComponent is tolerated because
    /// the overload below null-checks it.
    /// </summary>
    public static FitDepth GetFitDepth(this IVirtualHearingAid virtualHearingAid)
    {
        virtualHearingAid.ThrowIfNull(nameof(virtualHearingAid));

        return GetFitDepth(virtualHearingAid.GetComponent<IAcousticOptionsFeature>());
    }

    public static FitDepth GetFitDepth(this IAcousticOptionsFeature acousticOptionsFeature)
    {
        // A null feature and a null FitDepth adjustment both fall back to Aperture.
        return acousticOptionsFeature?.FitDepth?.Position ?? FitDepth.Aperture;
    }

    /// <summary>
    /// A null feature yields a null snapshot. Each absent adjustment leaves a null slot, which the
    /// apply method then skips. FitDepth is not captured.
    /// </summary>
    public static AcousticOptionChoices CaptureCurrentChoices(this IAcousticOptionsFeature acousticOptionsFeature)
    {
        if (acousticOptionsFeature == null)
        {
            return null;
        }

        return new AcousticOptionChoices(
            acousticOptionsFeature.RicReceiverType?.Position,
            acousticOptionsFeature.BteConnector?.Position,
            acousticOptionsFeature.TubeSize?.Position,
            acousticOptionsFeature.Earpiece?.Position,
            acousticOptionsFeature.Earbud?.Position,
            acousticOptionsFeature.ModelingVent?.Position);
    }

    /// <summary>
    /// Each option is applied independently in the order listed, and TrySetPosition's result is not
    /// checked.
    /// </summary>
    public static void ApplyAcousticOptionChoices(this IAcousticOptionsFeature acousticOptionsFeature, AcousticOptionChoices acousticOptionChoices)
    {
        if (acousticOptionsFeature == null || acousticOptionChoices == null)
        {
            return;
        }

        if (acousticOptionChoices.RicReceiverType != null)
        {
            acousticOptionsFeature.RicReceiverType?.TrySetPosition(acousticOptionChoices.RicReceiverType);
        }

        if (acousticOptionChoices.BteConnector != null)
        {

            acousticOptionsFeature.BteConnector?.TrySetPosition(acousticOptionChoices.BteConnector);
        }

        if (acousticOptionChoices.TubeSize != null)
        {
            acousticOptionsFeature.TubeSize?.TrySetPosition(acousticOptionChoices.TubeSize);
        }
        if (acousticOptionChoices.Earpiece != null)
        {
            acousticOptionsFeature.Earpiece?.TrySetPosition(acousticOptionChoices.Earpiece);
        }

        if (acousticOptionChoices.Earbud != null)
        {
            acousticOptionsFeature.Earbud?.TrySetPosition(acousticOptionChoices.Earbud);
        }

        if (acousticOptionChoices.ModelingVent != null)
        {
            acousticOptionsFeature.ModelingVent?.TrySetPosition(acousticOptionChoices.ModelingVent);
        }
    }

}
