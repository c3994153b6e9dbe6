using System.Collections;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Enums;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Misc;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces
{
    /// <summary>
    /// Discovery, login, EEPROM and firmware operations for a Speedport; most calls need a login
    /// handle.
    /// </summary>
    public interface ISpeedPortProgrammer
    {
        /// <summary>
        /// Gets all discovered programmers
        /// </summary>
        /// <returns>A list of all connected speedports</returns>
        ArrayList GetProgrammers { get; }

        /// <summary>
        /// Sends a message to the speedport and returns the same payload.  Used mostly for testing
        /// </summary>
        /// <param name="devicePath">The path to the speedport</param>
        /// <param name="payloadSize">The size of the payload</param>
        /// <param name="payload">The payload</param>
        /// <returns>The speedports response to the payload</returns>
        byte[] LoopBack(string devicePath, ushort payloadSize, byte[] payload);

        /// <summary>
        /// Login to a speedport
        /// </summary>
        /// <param name="devicePath">The path to the speedport</param>
        /// <returns>The login handle for all subsequent communication. Will return 0 if more then one user has tried to log in</returns>
        uint Login(string devicePath);

        /// <summary>
        /// Logout of a speedport
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <returns>True/False depending on response</returns>
        bool Logout(uint loginHandle);

        /// <summary>
        /// Check to determine if the speedport is logged in
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <returns>True/False depending on response</returns>
        bool LoggedIn(uint loginHandle);

        /// <summary>
        /// Determines if any programmer is logged in
        /// </summary>
        /// <param name="devicePath">The devicePath of the speedport</param>
        /// <returns>True/False depending on response</returns>
        bool AnyLoggedIn(string devicePath);

        /// <summary>
        /// Gets the current status of the speedport
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <returns>The current status of the speedport</returns>
        Status GetStatus(uint loginHandle);

        /// <summary>
        /// A unique identifier that allows a client application to determine when the Speedport's
        /// software has been updated.
        /// </summary>
        /// <param name="devicePath">The path to the speedport</param>
        /// <returns>A number and string that identify the version of a Speedport's software</returns>
        string GetEmbeddedSoftwareVersion(string devicePath);

        /// <summary>
        /// A unique identifier that allows a client application to detect a Speedport's
        /// firmware changes.  The firmware consists of all the code that is stored in a Speedport's EEPROM.
        /// </summary>
        /// <param name="devicePath">The path to the speedport</param>
        /// <returns>A number and string that identifies the version of a Speedport's firmware</returns>
        string GetHardwareVersion(string devicePath);

        /// <summary>
        /// All messages sent to a Speedport are of the same length in bytes. The first byte sent contains
        /// The length of the message in bytes. This method returns the size of all messages.
        /// </summary>
        /// <param name="devicePath">The path to the speedport</param>
        /// <returns>Number of bytes in the message</returns>
        uint GetMaxMsgSize(string devicePath);

        /// <summary>
        /// Sends a heartbeat Ping message to a Speedport.
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <returns>True/False depending on response</returns>
        bool Ping(uint loginHandle);

        /// <summary>
        /// Resets a Speedport programmer.
        /// </summary>
        /// <param name="devicePath">The path to the speedport</param>
        /// <returns>True/False depending on response</returns>
        bool Reset(string devicePath);

        /// <summary>
        /// Makes a call to DetectProgrammers to find any available Speedport devices connected to the system.
        /// </summary>
        /// <returns>True/False depending on response</returns>
        bool DetectProgrammer();

        /// <summary>
        /// Writes a sequence of bytes to a memory block. A Speedport has a memory map of 1024 memory blocks
        /// that are each 256-bytes long. The length must be 256-bytes with unused bytes marked with 0xff
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <param name="memoryBlock">The memory block to write to</param>
        /// <param name="data">The data to write</param>
        void WriteEeprom(uint loginHandle, ushort memoryBlock, byte[] data);

        /// <summary>
        /// Read a sequence of bytes from a memory block
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <param name="memoryBlock">The memory block to read from</param>
        /// <param name="numberOfBytesToRead">The number of bytes to read</param>
        /// <returns>A 256 byte array with the memory from the block read</returns>
        byte[] ReadEeprom(uint loginHandle, ushort memoryBlock, ushort numberOfBytesToRead);

        /// <summary>
        /// Checks to make sure the most up to date firmware is flashed to the programmer.
        /// A pre-commit verification is performed to literally confirm the EEPROM contents
        /// against the requested Persisted Object Store file(s).
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <param name="searchPath">The path of the files to search</param>
        /// <returns>True/False depending on response</returns>
        bool UpdateFirmwareIfOutOfDate(uint loginHandle, string searchPath);

        /// <summary>
        /// When the Speedport programmer has finished setting up all it's memory the Commit Mode
        /// command can be issued to write that memory to the non-volatile EEPROM. Commit Mode requests
        /// require approximately one-second per 256-byte EEPROM page to process.
        /// 
        /// A post verification is performed at the end of the commit operation to literally confirm the
        /// EEPROM contents against the requested Persisted Object Store file(s).
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <param name="numberOfMemoryBlocks">The number of memory blocks to commit</param>
        /// <returns>True/False depending on response</returns>
        bool CommitFirmware(uint loginHandle, ushort numberOfMemoryBlocks);

        /// <summary>
        /// Assigns a 10-byte serial number to a Speedport. When sending this call the programmer must listen
        /// on the right/default side at 7-bit address 0x42.
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <param name="password">
        /// Reserved for future use. This will allow the programmer, in the future, to lock itself
        /// after a serial number is assigned so that it cannot be changed without first sending
        /// a password.  Speedport will put 0x0000 into the EEPROM.
        /// </param>
        /// <param name="serialNumber">The serial number assigned to the Speedport</param>
        void SetSerialNumber(uint loginHandle, ushort password, byte[] serialNumber);

        /// <summary>
        /// This method is the same as above but does not require the user to listen at right side address 42
        /// </summary>
        /// <param name="loginHandle">the login handle</param>
        /// <param name="password">Reserved for Future Use -  client should just send 0x0000</param>
        /// <param name="serialNumber"></param>
        void SetSerialNumberForUnitTest(uint loginHandle, ushort password, byte[] serialNumber);

        /// <summary>
        /// Get the serial number of the Speedport
        /// </summary>
        /// <param name="devicePath">The path to the speedport</param>
        /// <returns>The serial number of the Speedport. SetSerialNumber determined its value.</returns>
        string GetSerialNumber(string devicePath);

        /// <summary>
        /// Control the Speedport's eight LEDs.
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <param name="side">The side of the Speedport</param>
        /// <param name="action">The action to take</param>
        void LedAction(uint loginHandle, LEDSide side, LEDAction action);        

        /// <summary>
        /// Set the boot eeprom, secondary eeprom and dac address
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <param name="bootEepromAddress">The boot eeprom address</param>
        /// <param name="secondaryEepromAddress">The secondary eeprom address</param>
        /// <param name="dacAddress">The dac address</param>
        void SetEEPROMI2CAddresses(uint loginHandle, byte bootEepromAddress, byte secondaryEepromAddress, byte dacAddress);

        /// <summary>
        /// Gets the device path
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <returns></returns>
        string GetDevicePath(uint loginHandle);

        /// <summary>
        /// Initialize the EEPROM to the default state
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <returns></returns>
        bool InitializeEEPROM(uint loginHandle);

        /// <summary>
        /// Enabled the bootloader to take control of the data clock lines
        /// </summary>
        /// <param name="loginHandle">The login handle</param>
        /// <returns></returns>
        bool EnableBootloaderUpgrade(uint loginHandle);

        /// <summary>
        /// Flush the USB buffer
        /// </summary>
        /// <param name="devicePath">The device path</param>
        /// <returns></returns>
        bool Flush(string devicePath);

        /// <summary>
        /// Change behavior of IgnoreThreadAccessMutex (obsolete) to IgnoreApiMutex
        /// </summary>
        /// <param name="bIngore">Set to true of false</param>
        /// <obsolete>Use IgnoreApiMutex instead.</obsolete>
        void IgnoreThreadAccessMutex(bool bIngore);
    }
}
