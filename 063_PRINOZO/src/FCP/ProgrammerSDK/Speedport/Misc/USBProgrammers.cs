using System;
using System.Collections.Generic;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interop;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    /// <summary>
    ///  class <c>USBProgrammers</c> maintains a collection of USB speedport programmer devices mapped against 
    ///  the device path
    /// </summary>
    class USBProgrammers
    {
        #region Member funcions
        /// <summary>
        ///  <c>USBProgrammers constructor</c> initialize dictionary
        /// </summary>
        public USBProgrammers()
        {
            // The dictionary is keyed by login handle; no locking is done, so concurrent callers
            // must synchronise access.
            m_USBProgrammerDictionary = new Dictionary<uint, USBProgrammer>();
        }
        #endregion

        #region Private member variables
        // dictionary for the collection of USB speedport programmer devices
        Dictionary<uint, USBProgrammer> m_USBProgrammerDictionary;
        #endregion

        #region Class except functions
        /// <summary>
        ///  <c>Add(uint loginHandle, USBProgrammer Programmer)</c> adds a device to device collection
        /// </summary>
        public bool Add(uint loginHandle, USBProgrammer Programmer)
        {
            bool retVal = false;

            try
            {
                // A duplicate handle throws ArgumentException, which is swallowed; the existing
                // entry stays and false is returned.
                m_USBProgrammerDictionary.Add(loginHandle, Programmer);
                retVal = true;
            }
            catch (ArgumentException)
            {
                // if the device is already added - do nothing
            }

            return retVal;
        }

        /// <summary>
        ///  <c>Delete</c> deletes a device from device collection
        /// </summary>
        public void Delete(uint loginHandle)
        {
            // Removing an unknown handle does nothing and raises no error.
            m_USBProgrammerDictionary.Remove(loginHandle);
        }

        /// <summary>
        ///  <c>Get</c> gets the collection of device corresponding to its login handle
        /// </summary>
        public USBProgrammer Get(uint loginHandle)
        {
            USBProgrammer retVal = null;
            try
            {
                // A missing handle returns null, so callers must check for null before use.
                retVal = m_USBProgrammerDictionary[loginHandle];
            }
            catch (KeyNotFoundException)
            {
                // return null 
            }
            return retVal;
        }

        /// <summary>
        ///  <c>GetAll</c> gets a collection of login Handle for each device
        /// </summary>
        public Dictionary<uint, USBProgrammer>.KeyCollection GetAll()
        {
            // The key collection is live; adding or deleting while iterating it throws
            // InvalidOperationException.
            return m_USBProgrammerDictionary.Keys;
        }

        public USBProgrammer Find(string DevicePath)
        {
            USBProgrammer retVal = null;
            // The loop does not stop at the first match, so if two devices share a path the last
            // one enumerated is returned; no match returns null.
            foreach (var USBProgrammerDevice in m_USBProgrammerDictionary.Values)
            {
                // The path comparison is ordinal and case-sensitive.
                if (USBProgrammerDevice.GetDevicePath() == DevicePath)
                {
                    retVal = USBProgrammerDevice;
                }
            }
            return retVal;
        }
        #endregion

    }
}
