/*
 * Exposes the acoustic options of one saved hearing aid as display strings for a read-only side
 * view. Most values come from an acoustic options selection service, each turned into the catalog
 * label for its current position. The matrix power level and receiver type are supplied at
 * construction. Most getters return an empty string when the service or a selector is missing.
 */
namespace ProFit.Application.FittingViews.SwapFit
{
    using System.Text;
    using ProFit.Application.FittingLogicCore.Extensions;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using ProFit.Framework.Components;
    using ProFitStringEnums;
    using ProFit.Framework.Utils;
    using PRINOZO.TeldeLia.Definition.ProductStructures;

    using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
    using PRINOZO.Common.ComponentFramework;

    using EarpieceKind = PRINOZO.VirtualFitting.ComponentFramework.Data.Earpiece;

    /// <summary>
    /// Read-only view model of the acoustic options of one hearing aid.
    /// </summary>
    public class ReadonlyAcousticOptionsSideViewModel
    {
        private readonly IAcousticOptionsSelectionService _acousticOptionsSelectionService;
        private readonly string _matrixPowerLevel;
        private readonly RicReceiverType _receiverType;

        /// <summary>
        /// The service may be null; the getters that read labels check it before use, so the view
        /// can still bind and show blank values.
        /// </summary>
        public ReadonlyAcousticOptionsSideViewModel(IAcousticOptionsSelectionService acousticOptionsSelectionService, string matrixPowerLevel, RicReceiverType receiverType)
        {
            _acousticOptionsSelectionService = acousticOptionsSelectionService;
            _matrixPowerLevel = matrixPowerLevel;
            _receiverType = receiverType;
        }

        public string Matrix
        {
            get { return _matrixPowerLevel ?? string.Empty; }
        }

        public string ReceiverType
        {
            // Translated through the receiver type's string key on every read.
            get
            {
                return UITranslator.GetString(_receiverType.GetStringKey());
            }
        }

        public string Connector
        {
            get
            {
                return _acousticOptionsSelectionService?.BteConnector?.GetCatLabelForCurrentPosition() ?? string.Empty;
            }
        }

        public string TubeSize
        {
            get
            {
                return _acousticOptionsSelectionService?.TubeSize?.GetCatLabelForCurrentPosition() ?? string.Empty;
            }
        }        

        /// <summary>
        /// The modeling vent label is used whenever a modeling vent selector exists and the
        /// earpiece is not an earbud, which includes the case where no earpiece is set; otherwise
        /// the earbud selector's label is shown.
        /// </summary>
        public string Vent
        {
            get
            {
                if (_acousticOptionsSelectionService != null)
                {
                    if (_acousticOptionsSelectionService.ModelingVent != null && _acousticOptionsSelectionService.Earpiece?.Position != EarpieceKind.Earbud)
                    {
                        return _acousticOptionsSelectionService.ModelingVent?.GetCatLabelForCurrentPosition();
                    }

                    return _acousticOptionsSelectionService.Earbud?.GetCatLabelForCurrentPosition();
                }

                return string.Empty;
            }
        }

        public string Earpiece
        {
            get
            {
                return _acousticOptionsSelectionService?.Earpiece?.GetCatLabelForCurrentPosition() ?? string.Empty;
            }
        }

        /// <summary>
        /// An earbud gives the plain vent heading, the three earmold kinds give the modeling-vent
        /// heading, and any other earpiece kind gives an empty heading.
        /// </summary>
        public string VentHeading
        {
            get 
            {
                var earpiece = _acousticOptionsSelectionService?.Earpiece?.Position;
                if (earpiece == EarpieceKind.Earbud)
                {
                    return UITranslator.GetString(ProFitStringKeys.fp_rd_contxt_vent);
                }
                if (earpiece == EarpieceKind.CustomAPEarmold || earpiece == EarpieceKind.Earmold || earpiece == EarpieceKind.RicEarmold)
                {
                    return UITranslator.GetString(ProFitStringKeys.fp_header_modeling_vent);
                }
                // With no earpiece, or no service, the heading depends on the modeling vent: none
                // gives the plain vent heading, a known position gives the modeling-vent heading,
                // and Unknown gives a third heading.
                if (earpiece == null)
                {
                    return _acousticOptionsSelectionService?.ModelingVent == null ? UITranslator.GetString(ProFitStringKeys.fp_rd_contxt_vent) : (_acousticOptionsSelectionService?.ModelingVent.Position != ModelingVent.Unknown ? UITranslator.GetString(ProFitStringKeys.fp_header_modeling_vent) : UITranslator.GetString(ProFitStringKeys.sf_so_vella_vent));
                }

                return string.Empty;
            }
        }
    }
}
