
namespace ProFit.Application.FittingLogicCore
{
    /// <summary>Contains information about how a given command completed.</summary>
    public class FeatureCommandCompletionInfo
    {
        private FeatureCommandCompletedStatus _CompletedStatus = FeatureCommandCompletedStatus.None;
        private string _Description = string.Empty;

        /// <summary>Default constructor that sets the completed status to <see cref="FeatureCommandCompletedStatus.None"/>.</summary>
        internal FeatureCommandCompletionInfo()
        {
            CompletedStatus = FeatureCommandCompletedStatus.None;
            Description = string.Empty;
        }

        /// <summary>Creates a new <see cref="FeatureCommandCompletionInfo"/>.</summary>
        /// <param name="completedStatus">The overall and Left status following the feature command.</param>
        public FeatureCommandCompletionInfo(FeatureCommandCompletedStatus completedStatus)
        {
            // Description keeps its field default of an empty string when this constructor is
            // used.
            CompletedStatus = completedStatus;
        }

        /// <summary>Creates a new <see cref="FeatureCommandCompletionInfo"/>.</summary>
        /// <param name="completedStatus">The overall and Left status following the feature command.</param>
        /// <param name="description">Describes the completed status, if needed.</param>
        public FeatureCommandCompletionInfo(FeatureCommandCompletedStatus completedStatus, string description) : this(completedStatus)
        {
            Description = description;
        }

        /// <summary>Compares this instance to another <see cref="FeatureCommandCompletionInfo"/> and returns true if both contain the same <see cref="CompletedStatus"/> and <see cref="Description"/> values.</summary>
        /// <param name="obj">The <see cref="FeatureCommandCompletionInfo"/> to compare to.</param>
        /// <returns>True if the <see cref="CompletedStatus"/> and <see cref="Description"/> values are equal in boths instances.</returns>
        public override bool Equals(object obj)
        {
            FeatureCommandCompletionInfo other = obj as FeatureCommandCompletionInfo;
            if (other == null)
            {
                return false;
            }

            // Description takes part in equality, so the same status with different descriptions
            // is not equal.
            return CompletedStatus == other.CompletedStatus && Description == other.Description;
        }

        /// <summary>Combines the hashcodes of <see cref="CompletedStatus"/> and <see cref="Description"/> to create a hashcode for this object.  The most significant two bytes are from <see cref="CompletedStatus"/> while the least significant two bytes are from <see cref="Description"/>.</summary>
        public override int GetHashCode()
        {
            // Status supplies bits 16 to 30 and the description hash supplies bits 0 to 15; bit 31
            // is masked off, so the result is never negative. For example, status hash 0x00020000
            // with description hash 0x1234ABCD gives 0x0002ABCD.
            return (CompletedStatus.GetHashCode() & 0x7FFF0000) |
                    (Description.GetHashCode() & 0xFFFF);
        }

        /// <summary>The reported completion status of the feature command.</summary>
        public FeatureCommandCompletedStatus CompletedStatus
        {
            get { return _CompletedStatus; }
            internal set { _CompletedStatus = value; }
        }
        /// <summary>An optional description of the completion status.</summary>
        public string Description
        {
            get { return _Description; }
            internal set { _Description = value; }
        }
    }
}
