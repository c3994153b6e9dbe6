using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    partial class AfsReadDfuPackageV1EndScriptPackageFrame
    {
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
