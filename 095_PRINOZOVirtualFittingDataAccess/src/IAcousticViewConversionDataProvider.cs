/*
 * Looks up the correction spectra used to convert between acoustic views: coupler differences,
 * residual cavity, real-ear coupler and insert corrections, insert to mold, microphone location
 * effect, unaided gain, and vent in and out. Every lookup takes the hearing aid configuration. The
 * patient-dependent ones also take the fitting formula, birth date, gender and formula options.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// The acoustic view conversion data (coupler and real-ear corrections, vent in and out) of a
    /// hearing aid configuration and its acoustic options.
    /// </summary>
    public interface IAcousticViewConversionDataProvider
    {
        Spectrum GetHearingAid1ToHearingAid2CouplerDifference(IHearingAidConfiguration hearingAidConfiguration, BteConnector bteConnector);

        /// <summary>
        /// Takes the trio useTalnomexBasedAcousticModeling, its version number and its index. The
        /// insert, unaided gain and vent lookups take the same trio, and callers pass all three
        /// together.
        /// </summary>
        Spectrum GetResidualCavityCorrection(FitDepth fitDepth, BteConnector bteConnector, RicReceiverType ricReceiverType,
            IHearingAidConfiguration hearingAidConfiguration, bool useTalnomexBasedAcousticModeling,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex);

        /// <summary>
        /// Depends on the patient through birth date and gender, as well as on the fitting formula
        /// and its options.
        /// </summary>
        Spectrum GetInsertRealEarCouplerDifference(FittingFormulaName fittingFormula, DateTime birthDate, Gender gender,
            IHearingAidConfiguration hearingAidConfiguration, BteConnector bteConnector, IFittingFormulaOptions fittingFormulaOptions,
            bool useTalnomexBasedAcousticModeling, int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex);

        Spectrum GetRealEarCouplerDifferenceCorrection(IHearingAidConfiguration hearingAidConfiguration);

        Spectrum GetInsertToMold(IHearingAidConfiguration hearingAidConfiguration);

        Spectrum GetMicrophoneLocationEffect(FitDepth fitDepth, IHearingAidConfiguration hearingAidConfiguration);

        Spectrum GetRealEarUnaidedGain(IHearingAidConfiguration hearingAidConfiguration, FittingFormulaName fittingFormula,
            DateTime birthDate, Gender gender, IFittingFormulaOptions fittingFormulaOptions, bool useTalnomexBasedAcousticModeling,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex);

        /// <summary>
        /// GetVentIn and GetVentOut take identical parameter lists, so the same arguments give the
        /// inward and the outward vent spectrum.
        /// </summary>
        Spectrum GetVentIn(ModelingVent modelingVent, Earbud earbud, Earpiece earpiece, RicReceiverType ricReceiverType,
            BteConnector bteConnector, IHearingAidConfiguration hearingAidConfiguration, bool useTalnomexBasedAcousticModeling,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex);

        Spectrum GetVentOut(ModelingVent modelingVent, Earbud earbud, Earpiece earpiece, RicReceiverType ricReceiverType,
            BteConnector bteConnector, IHearingAidConfiguration hearingAidConfiguration, bool useTalnomexBasedAcousticModeling,
            int talnomexBasedAcousticModelingVersionNumber, int talnomexBasedAcousticModelingIndex);

        /// <summary>
        /// Returns one correction spectrum per VentVectorRic key, read-only, for the whole
        /// configuration rather than for one vent.
        /// </summary>
        IReadOnlyDictionary<VentVectorRic, Spectrum> GetVentOutCorrections(IHearingAidConfiguration hearingAidConfiguration);
    }
}
