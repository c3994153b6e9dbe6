namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Interface for the supervisor
    /// </summary>
    public interface ISupervisorService
    {
        /// <summary>
        /// The command handler for GetCapabilities v1
        /// </summary>
        ISupGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

        /// <summary>
        /// The command handler for GetInterfaceStatus v1
        /// </summary>
        ISupGetInterfaceStatusV1Command GetInterfaceStatusV1 { get; }

        /// <summary>
        /// The command handler for GetRtsCapabilities v1
        /// </summary>
        ISupGetRtsCapabilitiesV1Command GetRtsCapabilitiesV1 { get; }

        /// <summary>
        /// The command handler for GetServiceCapabilities v1
        /// </summary>
        ISupGetServiceCapabilitiesV1Command GetServiceCapabilitiesV1 { get; }

        /// <summary>
        /// The command handler for GetServiceStatus v1
        /// </summary>
        ISupGetServiceStatusV1Command GetServiceStatusV1 { get; }

        /// <summary>
        /// The command handler for GetServices v1
        /// </summary>
        ISupGetServicesV1Command GetServicesV1 { get; }

        /// <summary>
        /// The command handler for GetSupRtsCapabilities v1
        /// </summary>
        ISupGetSupRtsCapabilitiesV1Command GetSupRtsCapabilitiesV1 { get; }

        /// <summary>
        /// The command handler for NoOp v1
        /// </summary>
        ISupNoOpV1Command NoOpV1 { get; }

        /// <summary>
        /// The command handler for ResetServices v1
        /// </summary>
        ISupResetServicesV1Command ResetServicesV1 { get; }

    }
}
