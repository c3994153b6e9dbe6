using System;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.AcousticOptionsSelection
{
    /// <summary>
    /// Provides an interface to acoustic options selection available to
    /// both per-ear and per-device levels in a binaural environment
    /// </summary>
    public interface IAcousticOptionsSelectionService : IVirtualFittingService
    {
        /// <summary>
        /// Triggered when the list of RicReceiverMatrix(s) are changed.
        /// </summary>
        event EventHandler RicReceiverMatrixListChanged;

        /// <summary>
        /// Triggered when user changes the RicReceiverMatrix selection.
        /// </summary>
        event EventHandler RicReceiverMatrixSelectedChanged;

        /// <summary>
        /// Gets the list of RicReceiverType based on selected ConnectorType.
        /// </summary>
        IReadOnlyList<RicReceiverType> RicReceiverTypeList { get; }

        /// <summary>
        /// Gets the selected RicReceiverType.
        /// </summary>
        RicReceiverType RicReceiverTypeSelected { get; set; }

        /// <summary>
        /// Gets the list of RicReceiverMatrices based on selected connector type (standard vs slim tip) 
        /// and number of channels (eg, 6/8/10) + beacon availability.
        /// </summary>
        IReadOnlyList<string> RicReceiverMatrixList { get; }

        /// <summary>
        /// Gets and sets the selected acoustic option represented by RicReceiverMatrix.
        /// </summary>
        string RicReceiverMatrixSelected { get; set; }

        /// <summary>
        /// Gets a value indicating the current selected Modeling Vent as reported by the wireless burst packet
        /// </summary>
        IAdjustment<ModelingVent> ModelingVent { get; }

        /// <summary>
        /// Gets a value indicating the current selected Earbud as reported by the wireless burst packet
        /// </summary>
        IAdjustment<Earbud> Earbud { get; }

        /// <summary>
        /// Gets a value indicating the current selected BTE Connector as reported by the wireless burst packet
        /// </summary>
        IAdjustment<BteConnector> BteConnector { get; }

        /// <summary>
        /// Gets a value indicating the current selected Tube Size as reported by the wireless burst packet
        /// </summary>
        IAdjustment<TubeSize> TubeSize { get; }

        /// <summary>
        /// Gets a value indicating the current selected Earpiece as reported by the wireless burst packet
        /// </summary>
        IAdjustment<Earpiece> Earpiece { get; }

        /// <summary>
        /// Gets a value indicating the current selected FitDepth as reported by the wireless burst packet
        /// </summary>
        IAdjustment<FitDepth> FitDepth { get; }
    }
}
