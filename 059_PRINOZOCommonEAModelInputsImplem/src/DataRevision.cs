/*
 * Keeps a revision counter that Update increments and Clone copies into a new instance, so a clone
 * compares equal to its source until either one is updated again.
 */
using System;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    public class DataRevision : IDataRevision
    {
        private UInt64 _revisionNumber;

        public DataRevision()
        {
            _revisionNumber = 0UL;
        }

        public void Update()
        {
            _revisionNumber++;
        }

        public bool Equals(IDataRevision other)
        {
            // Null and other IDataRevision implementations fail this match and compare unequal.
            if (!(other is DataRevision other2))
                return false;
            if (ReferenceEquals(other2, this))
                return true;
            return _revisionNumber == other2._revisionNumber;
        }

        public IDataRevision Clone()
        {
            return new DataRevision { _revisionNumber = this._revisionNumber };
        }
    }
}
