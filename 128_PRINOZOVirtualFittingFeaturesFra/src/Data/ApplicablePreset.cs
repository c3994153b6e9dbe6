namespace PRINOZO.VirtualFitting.Features.Framework.Data
{
    /// <summary>
    /// The presets a position map parameter applies to, as its ParameterPreset string names them.
    /// </summary>
    public enum ApplicablePreset
    {
        /// <summary>A global parameter (no ParameterPreset).</summary>
        None,

        /// <summary>One preset, "Preset N".</summary>
        PresetN,

        /// <summary>A parameter of its own for each preset.</summary>
        OneParameterPerPreset,

        /// <summary>One element of the parameter for each preset.</summary>
        OneElementPerPreset,

        /// <summary>Every preset of the product.</summary>
        AllPresets,

        /// <summary>Every fitting preset.</summary>
        AllFittingPresets,
    }
}
