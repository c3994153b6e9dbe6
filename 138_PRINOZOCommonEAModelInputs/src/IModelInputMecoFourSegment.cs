namespace PRINOZO.Common.EAModel.Inputs
{
    using System.Collections.Generic;

    /// <summary>
    /// Contains the inputs needed for the parameter calculations for the
    /// AADB Four-Segment Revision 4.0 MECO configuration.
    /// </summary>
    public interface IModelInputMecoFourSegment : IModelChangeNotifier
    {
        /// <summary>
        /// Gets a dictionary of the four-segment presets for this revision. The
        /// key is the <see cref="MecoModelInputSource" />. If an item for a key
        /// does not exist, a default value will be used for that preset.
        /// </summary>
        IReadOnlyDictionary<MecoModelInputSource, IModelInputMecoPresetFourSegment> MecoPresets { get; }

        /// <summary>
        /// Gets the full on gain shaping for the four-segment formula. This is
        /// expected to be an array of four values (one for revision 4, two for
        /// revision 5).
        /// </summary>
        IReadOnlyList<double> FullOnGainShaping { get; }

        /// <summary>
        /// Gets the directional gain limit for the four-segment formula. This
        /// is expected to be an array of four values (one for revision 4, two
        /// for revision 5).
        /// </summary>
        IReadOnlyList<double> DirectionalGainLimit { get; }
    }
}
