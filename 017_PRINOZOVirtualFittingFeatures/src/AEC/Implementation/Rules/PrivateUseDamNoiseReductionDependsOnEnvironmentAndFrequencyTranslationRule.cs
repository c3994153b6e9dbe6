/*
 * Decides whether DAM noise reduction is used and writes the answer to its adjustment even when
 * that adjustment is disabled. The decision reads the patient age group, frequency translation on
 * this side and, when set, on the other side, and the environment on both sides. Apply(bool) does
 * the work and skips during deserialization. The dependency-rule Apply ignores its arguments and
 * runs that decision as a non-deserializing call. The other-side adjustments are optional
 * properties assigned after construction.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PatientInfo;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
  public class PrivateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule : IAdjustmentPositionDependencyRule<bool, bool>
  {
    public static readonly HashSet<EnvironmentName> UnsupportedEnvironments = new HashSet<EnvironmentName>(
      new[]
      {
        EnvironmentName.Mute,
        EnvironmentName.Streaming,
        EnvironmentName.Telephone,
        EnvironmentName.AutomaticTelephone,
        EnvironmentName.Telecoil,
        EnvironmentName.AutomaticTelecoil,
        EnvironmentName.TelecoilLoop,
        EnvironmentName.ReceiveStreamingFromNonAcoustic,
        EnvironmentName.ReceiveStreamingFromNonAcousticMicOn0dB,
        EnvironmentName.ReceiveStreamingFromNonAcousticMicOnMinus3dB,
        EnvironmentName.ReceiveStreamingFromNonAcousticMicOnMinus6dB,
        EnvironmentName.ReceiveStreamingFromNonAcousticMicOnMinus9dB,
        EnvironmentName.ReceiveStreamingFromAcoustic,
        EnvironmentName.ReceiveStreamingFromAcousticMicOn0dB,
        EnvironmentName.ReceiveStreamingFromAcousticMicOnMinus3dB,
        EnvironmentName.ReceiveStreamingFromAcousticMicOnMinus6dB,
        EnvironmentName.ReceiveStreamingFromAcousticMicOnMinus9dB,
        EnvironmentName.NormalOffset0db,
        EnvironmentName.NormalOffsetMinus6db,
        EnvironmentName.NormalOffsetMinus10db,
        EnvironmentName.NormalOffsetMinus16db,
        EnvironmentName.NormalOffsetMinus40db,
      });

    /// <summary>
    /// The target adjustment. It and the environment adjustment are stored without null checks,
    /// unlike frequency translation.
    /// </summary>
    private IAdjustment<bool> _useDamNoiseReductionAdjustment;
    private readonly IAdjustment<bool> _isFrequencyTranslationEnabled;
    private readonly IAdjustment<EnvironmentName> _environmentAdjustment;
    private readonly IPatientInformationFeature _patientInformationFeature;
    /// <summary>
    /// Optional; when it is null, only this side's frequency translation counts.
    /// </summary>
    public IAdjustment<bool> OtherSideIsFrequencyTranslationEnabled { get; set; }
    /// <summary>
    /// Optional; when it is null, an unsupported local environment alone turns DAM noise reduction
    /// off.
    /// </summary>
    public IAdjustment<EnvironmentName> OtherSideEnvironmentAdjustment { get; set; }

    public PrivateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule(IAdjustment<bool> useDamNoiseReduction, IAdjustment<EnvironmentName> environmentAdjustment, IAdjustment<bool> isFrequencyTranslationEnabled, IPatientInformationFeature patientInformationFeature)
    {
      this._useDamNoiseReductionAdjustment = useDamNoiseReduction;
      this._environmentAdjustment = environmentAdjustment;
      this._isFrequencyTranslationEnabled = isFrequencyTranslationEnabled.ThrowIfNull(nameof(isFrequencyTranslationEnabled));
      this._patientInformationFeature = patientInformationFeature;
    }

    public void Apply(bool isDeserializing)
    {
      if (isDeserializing)
        return;

      // Any age group other than Adult forces false before frequency translation or environment
      // are considered.
      if (this._patientInformationFeature.PatientAgeGroup != PatientAgeGroup.Adult)
      {
        this._useDamNoiseReductionAdjustment.SetPositionEvenIfDisabled(false);
        return;
      }

      bool usesDamNoiseReduction = true;

      // Frequency translation enabled on either side rules DAM noise reduction out.
      if (this._isFrequencyTranslationEnabled.Position || this.OtherSideIsFrequencyTranslationEnabled?.Position == true)
        usesDamNoiseReduction = false;
      
      // An unsupported environment on this side is tolerated only if the other side exists and its
      // environment supports DAM noise reduction. Example: this side unsupported and the other
      // side supported keeps true, while the same case with no other side gives false.
      if (!this._environmentAdjustment.Position.CanDamNoiseReductionBeEnabledInEnvironment())
      {
        if (this.OtherSideEnvironmentAdjustment?.Position.CanDamNoiseReductionBeEnabledInEnvironment() != true)
          usesDamNoiseReduction = false;
      }

      this._useDamNoiseReductionAdjustment.SetPositionEvenIfDisabled(usesDamNoiseReduction);
    }

    public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
    {
      // Every position change runs the full decision as a non-deserializing call, whichever
      // adjustment changed.
      this.Apply(false);
    }
  }
}
