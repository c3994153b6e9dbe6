/*
 * Records only the moment it was constructed, exposed read-only through Created.
 */
using System;

namespace FMODWrapper
{
    public class FMODEventCategory
    {
        public FMODEventCategory()
        {
        }

        public DateTime Created { get { return m_Created; } }
        private DateTime m_Created = DateTime.Now;
    }
}
