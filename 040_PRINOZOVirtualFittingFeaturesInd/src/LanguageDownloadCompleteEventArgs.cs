/*
 * Event data reporting only whether a language download succeeded.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    public class LanguageDownloadCompleteEventArgs : EventArgs
    {
        public bool DownloadSucceeded { get; }

        public LanguageDownloadCompleteEventArgs(bool succeeded)
        {
            DownloadSucceeded = succeeded;
        }
    }
}
