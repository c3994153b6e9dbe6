namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager
{
	/// <summary>
	///  See "sm_keys_index" and "How to Store Bonds for Peripheral Repeated Pairing (LE)" in Bluegiga's documentation
	///  for details.
	///  
	/// Constants are key names contained in the Bluegiga stack's persistent store.
	/// </summary>
	public enum PersistentStoreKey : ushort
	{
		/// <summary>
		/// Default value.
		/// </summary>
		None                                                            = 0x0000,

		/// <summary>
		/// Unset-bit == open/available slot.
		/// Set-bit == unavailable address.
		/// </summary>
		BondHandleSlotIndexBitmap             = 0x0002,

		/// <summary>
		/// Long-term key received from the peripheral.
		/// </summary>
		PeripheralLongTermKey             = 0x0080,

		/// <summary>
		/// The peripheral's diversifier and peripheral random value.
		/// </summary>
		PeripheralEncryptionDiversifierAndRandomValue        = 0x0084,

		/// <summary>
		/// We receive the peripheral's IRK,
		/// which can be used to decrypt its private address to determine
		/// MAC-identity (i.e. identity that we can trust that we are consistently
		/// connecting to the same device).
		/// </summary>
		PeripheralIdentityResolvingKey                     = 0x0083,

		/// <summary>
		/// Identity address of the peripheral, which is used to match bonds to devices.
		/// </summary>
		PeripheralIdentityAddress                          = 0x0081,

		/// <summary>
		/// Central's encryption diversifier and random value, kept per peripheral. They are only
		/// written when includeCentralEdivAndRand is true.
		/// </summary>
		CentralEncryptedDiversifierAndRandomPerPeripheral  = 0x0086,

		/// <summary>
		/// Records which keys are present in a slot and how long each one is.
		/// </summary>
		KeyPropertiesAndLengths           = 0x0087,

		/// <summary>
		/// Central's own identity resolving key. Its value is below 0x0080, unlike the
		/// per-peripheral keys.
		/// </summary>
		CentralIdentityResolvingKey                        = 0x0007,

		/// <summary>
		/// First key of the user data range: a single value, never slotted.
		/// </summary>
		User                                                            = 0x8000,
	}
}
