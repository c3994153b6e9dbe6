/*
 * Event data that wraps one RealTimeCaptureGraphics instance; the capture graphics manager creates
 * it when it raises its added and deleted events, so handlers receive the affected graphics
 * object.
 */
using System;

namespace ProFit.Application.Main.RealTimeCapture
{
    public class CaptureGraphicsTransactionEventArgs : EventArgs
    {
        private RealTimeCaptureGraphics m_realTimeCaptureGraphics;
        public CaptureGraphicsTransactionEventArgs(RealTimeCaptureGraphics realTimeCaptureGraphics)
        {
            m_realTimeCaptureGraphics = realTimeCaptureGraphics;
        }

        public RealTimeCaptureGraphics RealTimeCaptureGraphics
        {
            get
            {
                return m_realTimeCaptureGraphics;
            }
        }
    }
}
