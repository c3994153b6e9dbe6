/*
 * Pairs a program string with an integer sort order, both setters tagged as implicitly used.
 */
using PRINOZO.Common.DataAccess;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class ProgramDataResult
    {
        [UsedImplicitly]
        public string Program { get; set; }

        [UsedImplicitly]
        public int SortOrder { get; set; }
    }
}
