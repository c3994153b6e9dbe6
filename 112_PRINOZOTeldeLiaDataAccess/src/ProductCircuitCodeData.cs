/*
 * Holds right and left product circuit code strings, a program string and a default flag, with
 * each setter tagged as implicitly used.
 */
using System.Data.Common;
using PRINOZO.Common.DataAccess;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class ProductCircuitCodeData
    {
        [UsedImplicitly]
        public string ProductCircuitCodeRight { get; set; }

        [UsedImplicitly]
        public string ProductCircuitCodeLeft { get; set; }

        [UsedImplicitly]
        public bool IsDefault { get; set; }

        [UsedImplicitly]
        public string ProductCircuitCodeProgram { get; set; }
    }
}
