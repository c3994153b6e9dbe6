namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums
{
	/// <summary>
	/// Controls how the Security Manager "Passkey/OOB Exchange" is handled.
	/// Used to describe the input/output devices and their methods to act
	/// as an origin/destination for a passkey.
	/// </summary>
	internal enum IoCapabilities : byte
	{
		/// <summary>
		/// Values are byte codes sent to the dongle, so they must not be renumbered.
		/// </summary>
		DisplayOnly			 = 0,
		DisplayWithYesNoInput = 1,
		KeyboardOnly		 = 2,
		NoInputNoOutput		 = 3,
		KeyboardAndDisplay	 = 4,
	}
}
