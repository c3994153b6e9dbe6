/*
 * Wraps an FMOD event group so callers can look up its events by index or name, walk its child
 * groups, count both, and load sample data. Each lookup fetches the FMOD object and wraps it in a
 * new FMODEvent or FMODEventGroup, so wrappers are never cached or shared between calls. Every
 * FMOD failure goes through FMODErrorCheck and becomes an FMODException, except in EventExists.
 */
using System;

namespace FMODWrapper
{
    public class FMODEventGroup
    {
        private FMOD.EventGroup m_eventGroup;

        public DateTime Created { get { return m_Created; } }
        private DateTime m_Created = DateTime.Now;

        public FMODEventGroup(FMOD.EventGroup eventGroup)
        {
            m_eventGroup = eventGroup;
        }

        public FMODEvent GetEvent(int index)
        {
            FMOD.Event ev = null;
            FMODErrorCheck.ERRCHECK(m_eventGroup.getEventByIndex(index, FMOD.EVENT_MODE.USERDSP, ref ev));

            // The FMODEvent constructor reads the event's name through getInfo, so a bad event
            // handle throws here as well as in the lookup above.
            return new FMODEvent(ev);
        }

        public FMODEvent GetEvent(string eventName)
        {
            FMOD.Event ev = null;
            FMODErrorCheck.ERRCHECK(m_eventGroup.getEvent(eventName, FMOD.EVENT_MODE.USERDSP, ref ev));

            return new FMODEvent(ev);
        }

        public FMODEventGroup GetChildGroup(int index)
        {
            FMOD.EventGroup eventGroup = null;
            FMODErrorCheck.ERRCHECK(m_eventGroup.getGroupByIndex(index, false, ref eventGroup));
            return new FMODEventGroup(eventGroup);
        }

        public bool EventExists(string eventName)
        {
            FMOD.Event ev = null;
            // A failed lookup returns false here instead of throwing, and the event is fetched in
            // INFOONLY mode.
            return m_eventGroup.getEvent(eventName, FMOD.EVENT_MODE.INFOONLY, ref ev) == FMOD.RESULT.OK;
        }

        public int NumEvents
        {
            get
            {
                int numEvents = 0;
                FMODErrorCheck.ERRCHECK(m_eventGroup.getNumEvents(ref numEvents));
                return numEvents;
            }
        }

        public int NumChildGroups
        {
            get
            {
                int numGroups = 0;
                FMODErrorCheck.ERRCHECK(m_eventGroup.getNumGroups(ref numGroups));
                return numGroups;
            }
        }

        public void LoadEventData()
        {
            FMODErrorCheck.ERRCHECK(m_eventGroup.loadEventData(FMOD.EVENT_RESOURCE.SAMPLES, FMOD.EVENT_MODE.DEFAULT));
        }
    }
}
