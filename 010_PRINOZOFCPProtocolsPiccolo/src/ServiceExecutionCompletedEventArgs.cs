/*
 * Event data carrying one PiccoloServiceType, fixed at construction.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class ServiceExecutionCompletedEventArgs : EventArgs
    {
        public ServiceExecutionCompletedEventArgs(PiccoloServiceType service)
        {
            Service = service;
        }

        public PiccoloServiceType Service { get; }
    }
}
