/*
 * Tracks self-diagnosis state for one bound fitting instrument. The self-check service is looked
 * up through the instrument's controller chain on every access. Status is computed fresh each time
 * as a five-way enum, and GetSelfDiagnosisStatus turns it into a SelfDiagnosisStatus struct of
 * flags plus translated indicator text. Until BindToInstrument is called, or after
 * UnbindFromInstrument, the service is null and status reads Unavailable. Side, however, needs a
 * bound instrument.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.SelfCheck;
using ProFit.Controls.CustomMessageCore;
using ProFit.Resources.GlobalResources;
using Shared.Framework.Components;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// An immutable snapshot, since every field is readonly and set only by the constructor.
    /// </summary>
    public struct SelfDiagnosisStatus
    {
        public readonly bool Available;
        public readonly bool BaselineExists;
        public readonly bool ValidResultsExist;
        public readonly string IndicatorText;
        public readonly bool CanShowDialog;

        public SelfDiagnosisStatus(bool available, bool baselineExists, bool validResultsExist, string indicatorText, bool canShowDialog)
        {
            this.Available = available;
            this.BaselineExists = baselineExists;
            this.ValidResultsExist = validResultsExist;
            this.IndicatorText = indicatorText;
            this.CanShowDialog = canShowDialog;
        }
    }

    public class SelfDiagnosisSideManager
    {
        /// <summary>
        /// Null until BindToInstrument is called, and reset to null by UnbindFromInstrument.
        /// </summary>
        private IFittingInstrument _fittingInstrument;

        /// <summary>
        /// Backing storage for StatusChanged, added to and removed from through the
        /// WeakMulticastDelegate helpers.
        /// </summary>
        private WeakMulticastDelegate<EventHandler> _statusChanged;

        public Side Side => _fittingInstrument.Side;

        /// <summary>
        /// The null-conditional chain yields null when the manager is unbound or when any link in
        /// the chain is missing. It is re-evaluated on each read.
        /// </summary>
        public ISelfCheckService SelfCheckService => _fittingInstrument?.MarketedHearingAidController?.HearingAidController?.GetComponent<ISelfCheckService>();

        public bool IsSupported => SelfCheckService != null;

        public void BindToInstrument(IFittingInstrument fittingInstrument)
        {
            this._fittingInstrument = fittingInstrument;
        }

        public void UnbindFromInstrument()
        {
            this._fittingInstrument = null;
        }

        [WeakEvent("_statusChanged")]
        public event EventHandler StatusChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _statusChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _statusChanged, value); }
        }

        private void OnStatusChanged()
        {
            _statusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Refresh only raises StatusChanged. Subscribers must query the status again themselves.
        /// </summary>
        public void Refresh()
        {
            OnStatusChanged();
        }

        private void acousticPlumbing_SelfDiagnosisDataNeedsRefresh(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// The first matching check wins. For example, if a baseline is captured and a result
        /// exists whose IsDiagnosticSuccessful is false or null, the result is Fail.
        /// </summary>
        public SelfDiagnosisManager.SelfDiagnosisStatus GetNonCachedSelfDiagnosisStatus(bool allowDefaultData)
        {
            if (SelfCheckService == null)
            {
                return SelfDiagnosisManager.SelfDiagnosisStatus.Unavailable;
            }
            else if (!SelfCheckService.IsBaselineCaptured)
            {
                return SelfDiagnosisManager.SelfDiagnosisStatus.NoBaselineExists;
            }
            else if (SelfCheckService.SelfCheckDiagnosticResult == null)
            {
                return SelfDiagnosisManager.SelfDiagnosisStatus.BaselineExistsButNoResults;
            }
            else if (SelfCheckService.SelfCheckDiagnosticResult.IsDiagnosticSuccessful == true)
            {
                return SelfDiagnosisManager.SelfDiagnosisStatus.Pass;
            }

            return SelfDiagnosisManager.SelfDiagnosisStatus.Fail;
        }

        public bool HasBaseline()
        {
            return SelfCheckService != null && SelfCheckService.IsBaselineCaptured;
        }

        public bool SupportsBaseline()
        {
            return SelfCheckService != null && SelfCheckService.IsBaselineSupported;
        }

        /// <summary>
        /// For example, BaselineExistsButNoResults gives available true, baselineExists true,
        /// validResultsExist false, and canShowDialog true. An unbound manager gives false for all
        /// four. A Live instrument without a service still allows the dialog.
        /// </summary>
        public SelfDiagnosisStatus GetSelfDiagnosisStatus(bool allowDefaultData, string unavailableText)
        {
            var status = GetNonCachedSelfDiagnosisStatus(allowDefaultData);
            string text = GetText(status, unavailableText);

            bool available = status != SelfDiagnosisManager.SelfDiagnosisStatus.Unavailable;
            bool baselineExists = status != SelfDiagnosisManager.SelfDiagnosisStatus.Unavailable && status != SelfDiagnosisManager.SelfDiagnosisStatus.NoBaselineExists;
            bool validResultsExist = ValidSelfDiagResultsExist();

            bool canShowDialog = (baselineExists || validResultsExist || _fittingInstrument?.Source == FittingInstrumentSource.Live);

            return new SelfDiagnosisStatus(available, baselineExists, validResultsExist, text, canShowDialog);
        }

        /// <summary>
        /// True only when a result exists and reports success. A null service or a null result
        /// makes the comparison with true evaluate to false.
        /// </summary>
        private bool ValidSelfDiagResultsExist()
        {
            return SelfCheckService?.SelfCheckDiagnosticResult?.IsDiagnosticSuccessful == true;
        }

        /// <summary>
        /// The caller's unavailableText covers Unavailable and any unlisted value. Every other
        /// status uses a translated string.
        /// </summary>
        private string GetText(SelfDiagnosisManager.SelfDiagnosisStatus status, string unavailableText)
        {
            switch (status)
            {
                case SelfDiagnosisManager.SelfDiagnosisStatus.BaselineExistsButNoResults:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StatusSelfDiagBaselineExists);

                case SelfDiagnosisManager.SelfDiagnosisStatus.Fail:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StatusSelfDiagFail);

                case SelfDiagnosisManager.SelfDiagnosisStatus.NoBaselineExists:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NoBaselineExists);

                case SelfDiagnosisManager.SelfDiagnosisStatus.Pass:
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StatusSelfDiagPass);

                case SelfDiagnosisManager.SelfDiagnosisStatus.Unavailable:
                default:
                    return unavailableText;
            }
        }
    }
}
