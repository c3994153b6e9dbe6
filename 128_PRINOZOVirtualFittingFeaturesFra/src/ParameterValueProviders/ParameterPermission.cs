namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
    /// <summary>
    /// What may be done with the parameter behind a parameter value provider.
    /// </summary>
    public enum ParameterPermission
    {
        /// <summary>Read, written and sent to the hearing aid.</summary>
        Unrestricted,

        /// <summary>Set once (by deserialization); a later change throws. Not written to the hearing aid.</summary>
        ReadOnly,

        /// <summary>Changes freely but is not written to the hearing aid.</summary>
        DoNotWriteToAid,

        /// <summary>The spelling most feature files use for <see cref="Unrestricted"/>.</summary>
        ReadWrite = Unrestricted,

        /// <summary>Other spellings of feature files for <see cref="Unrestricted"/>: the value is written to the aid.</summary>
        AlwaysReadWrite = Unrestricted,
        WriteOnly = Unrestricted,
        AlwaysGetParameterValue = Unrestricted,
        Product = Unrestricted,

        /// <summary>The spelling indicator and volume files use for <see cref="ReadOnly"/>.</summary>
        Read = ReadOnly,

        /// <summary>The spelling of private holder parameters for <see cref="DoNotWriteToAid"/>.</summary>
        None = DoNotWriteToAid,
    }
}
