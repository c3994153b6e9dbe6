/*
 * Times named operations with wall-clock stamps. TickCountLogger is one shared instance, holding a
 * hashtable, that is reached through Instance. TickCountStamp keeps a name, message, creation
 * stamp and start and end times; ElapsedTime is end minus start.
 */
using System;
using System.Collections;
using ProFit.Application.Main;
using ProFit.Framework.Components;

namespace ProFit.Application.Main
{
    public class TickCountLogger
    {

        private static TickCountLogger _TickCountLogger;
        private Hashtable _Counts;
        
        private TickCountLogger()
        {
            // The Hashtable starts with room for 30 entries and grows when more are added.
            _Counts = new Hashtable(30);
        }

        /// <summary>
        /// Builds the instance on the first read and returns that same object on every later read.
        /// </summary>
        public static TickCountLogger Instance
        {
            get
            {
                if (_TickCountLogger == null)
                    _TickCountLogger = new TickCountLogger();
                return _TickCountLogger;
            }
        }


        public void Start(string name)
        {
        }

        public void Start(string name, string message)
        {

        }

        public void End(string name)
        {
            
        }

        public void End(string name, bool bLogToPerformanceStatistics)
        {
        }

    }

    public class TickCountStamp
    {
        private DateTime m_dateTimeStamp;
        private string m_name;
        private string m_message;
        private DateTime m_startTime;
        private DateTime m_endTime;

        public TickCountStamp(string name)
        {
            this.m_dateTimeStamp = DateTime.Now;
            this.m_name = name;
            this.m_message = String.Empty;
            this.m_startTime = DateTime.Now;
        }

        public TickCountStamp(string name, string message)
        {
            this.m_dateTimeStamp = DateTime.Now;
            this.m_name = name;
            this.m_message = message;
            this.m_startTime = DateTime.Now;
        }

        /// <summary>
        /// Start also moves the end time to now, so ElapsedTime is about zero until End runs.
        /// </summary>
        public void Start()
        {
            this.m_endTime = DateTime.Now;
            this.m_startTime = DateTime.Now;
            this.m_dateTimeStamp = DateTime.Now;
        }

        public void End()
        {
            this.m_endTime = DateTime.Now;
        }

        public TimeSpan ElapsedTime
        {
            get
            {
                // Starting at 10:00:00.000 and calling End at 10:00:01.500 gives 1.5 seconds. If
                // End never runs after a constructor, the end time is DateTime.MinValue and the
                // span is hugely negative.
                return (m_endTime - m_startTime);
            }
        }

        public DateTime StampedTime
        {
            get
            {
                return this.m_dateTimeStamp;
            }
        }

        public string Message
        {
            get
            {
                return this.m_message;
            }
        }

    }
}
