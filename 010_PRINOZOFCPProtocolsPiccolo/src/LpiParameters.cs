namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// LPI parameter ids the wireless connection (111) reads by id: the boot count is the one the protocol reads
    /// (<see cref="eAidLpiV1ParameterId"/>), and the identity ids of the aid's identity array.
    /// </summary>
    public static class LpiParameters
    {
        public const ushort StorageParameterBootCountId = (ushort)eAidLpiV1ParameterId.OptionalNumberOfResetsSinceFactoryFit;
        public const ushort DeviceIdentityResolvingKeyId = 204;
        public const ushort DeviceBleAddressId = 205;
    }
}
