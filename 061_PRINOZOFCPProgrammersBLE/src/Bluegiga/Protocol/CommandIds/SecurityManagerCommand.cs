namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds
{
    //http://developer.bluegiga.com/modules/ble-stack-modules/security-manager
    public enum SecurityManagerCommand : byte
    {
        /// <summary>
        /// Command codes for the security manager class; value 4 is left out on purpose.
        /// </summary>
        EncryptAndOptionallyBondIfRequested = 0x00,	//http://developer.bluegiga.com/ble-tutorials/encrypting-and-bonding
        SetBondableMode = 0x01,
        DeleteBonding = 0x02,	//http://developer.bluegiga.com/ble-tutorials/encrypting-and-bonding
        ConfigureSecurityManagerCapabilitiesAndFlags = 0x03,
        GetBonds = 0x05		//4 is missing intentionally: http://developer.bluegiga.com/ble-tutorials/encrypting-and-bonding "Issuing the sm_get_bonds command would list all the bonds stored on the module."
    }
}
