/*
 * Loads CFX object files stored encrypted: the file at the given path is decrypted to text and
 * then parsed with the bank properties supplied at construction.
 */
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Parameters.MemoryModel;

using System.Collections.Generic;


namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.CfxAndRCore
{
    public class CfxFileLoader : IObjectFileLoader
    {
        private readonly IDictionary<MemoryIdentifier, MemoryProperties> _memoryBankProperties;


        public CfxFileLoader(IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            _memoryBankProperties   = memoryBankProperties;
        }


        /// <summary>
        /// Decryption and parse errors are not caught here and reach the caller.
        /// </summary>
        public IObjectFile LoadObjectFile(string filePath)
        {
            return CfxAndRCoreFile.Parse(CfxAndRCoreFile.Format.CFX, DataEncryptor.DecryptToString(filePath), _memoryBankProperties);
        }
    }
}
