/*
 * Exposes waveform data and raises WaveformDataChanged when it changes.
 */
using System;
using ProFit.Framework.WaveForm;

namespace ProFit.Application.GlobalViews.Dialogs
{
    public interface IWfmDataSource
    {
        WFMData WaveformData { get; }
        event EventHandler WaveformDataChanged;
    }
}
