using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.Main
{
    /// <summary>
    /// This class gets published by the GraphController and is subsequently broadcast to–and–handled by instances 
    /// of the FittingDisplayPresenter class.
    /// </summary>
    public class GraphDisplayModeChange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphDisplayModeChange"/> class.
        /// </summary>
        /// <param name="inputStimulusChange">The input stimulus change.</param>
        /// <param name="graphDisplayTypeChange">The graph display type change.</param>
        /// <param name="multiCurveChange">The multi curve change.</param>
        /// <param name="couplerChange">The coupler change.</param>
        /// <param name="showInputStimulusChange">The show input stimulus.</param>
        /// <param name="showDeviceGain">The show device gain.</param>
        public GraphDisplayModeChange(
            InputStimulusType? inputStimulusChange = null,
            GraphDisplayType? graphDisplayTypeChange = null,
            bool? multiCurveChange = null,
            CouplerMode? couplerChange = null,
            bool? showInputStimulusChange = null,
            bool? showDeviceGain = null)
        {
            // Every argument defaults to null, meaning unchanged. A new GraphDisplayModeChange()
            // therefore carries no change at all, and each field only needs setting when it
            // actually changed.
            InputStimulusChange = inputStimulusChange;
            GraphDisplayTypeChange = graphDisplayTypeChange;
            MultiCurveChange = multiCurveChange;
            CouplerChange = couplerChange;
            ShowInputStimulusChange = showInputStimulusChange;
            // Like the other fields, ShowDeviceGain is null when the device gain visibility did
            // not change.
            ShowDeviceGain = showDeviceGain;
        }

        /// <summary>
        /// An enum representing the changed input stimulus type.  Null if the 
        /// input stimulus type did not change.
        /// </summary>
        public readonly InputStimulusType? InputStimulusChange;

        /// <summary>
        /// An enum representing the changed graph display type.  Null if the 
        /// graph display type did not change.
        /// </summary>
        public readonly GraphDisplayType? GraphDisplayTypeChange;

        /// <summary>
        /// A bool representing the changed multi-curve type.  Null if the 
        /// muti-curve type did not change.
        /// </summary>
        public readonly bool? MultiCurveChange;

        /// <summary>
        /// An enum representing the changed coupler mode.  Null if the 
        /// coupler mode did not change.
        /// </summary>
        public readonly CouplerMode? CouplerChange;

        /// <summary>
        /// Mode for by-pass input display.
        /// This can be null if there is no status change
        /// </summary>
        public readonly bool? ShowInputStimulusChange;

        /// <summary>
        /// Flag to indicate if the device gain is visible on the graphs
        /// </summary>
        public readonly bool? ShowDeviceGain;
    }
}
