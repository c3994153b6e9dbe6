/*
 * Pairs a program string with a hearing aid configuration ID, both setters tagged as implicitly
 * used.
 */
using PRINOZO.Common.DataAccess;
using JetBrains.Annotations;

namespace PRINOZO.TeldeLia.DataAccess
{
    public class EquivalentConfigurationDataResult
    {
        [UsedImplicitly]
        public string Program { get; set; }

        [UsedImplicitly]
        public int HearingAidConfigurationId { get; set; }
    }
}
