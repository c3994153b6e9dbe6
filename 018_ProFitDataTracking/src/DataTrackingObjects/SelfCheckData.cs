namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// a class for holding data about a previously run slef check
    /// </summary>
    public class SelfCheckData
    {
        /// <summary>
        /// Both fields start empty rather than null.
        /// </summary>
        public SelfCheckData()
        {
            RunFrom = string.Empty;
            Routine = string.Empty;
        }

        /// <summary>
        /// where this routine was run from
        /// </summary>
        public string RunFrom { get; set; }

        /// <summary>
        /// what routine was performed
        /// </summary>
        public string Routine { get; set; }
    }
}
