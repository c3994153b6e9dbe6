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
    }
}
