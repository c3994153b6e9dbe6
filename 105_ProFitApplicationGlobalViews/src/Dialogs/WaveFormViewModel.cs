/*
 * Mirrors a waveform data source into the bindable Waveform property: each WaveformDataChanged
 * event copies the source's current WaveformData into it, and SetProperty raises the change
 * notification.
 */
using System;
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.WaveForm;

namespace ProFit.Application.GlobalViews.Dialogs
{


    public class WaveFormViewModel : PropertyChangedViewModel
    {
        private ProFit.Framework.WaveForm.WFMData _waveform;
        private readonly IWfmDataSource _wfmDataSource;

        /// <summary>
        /// Waveform stays null until the source first raises WaveformDataChanged, because the
        /// constructor only subscribes and does not read the source's current data.
        /// </summary>
        public WaveFormViewModel(IWfmDataSource wfmDataSource)
        {
            _wfmDataSource = wfmDataSource;
            _wfmDataSource.WaveformDataChanged += WfmDataSourceOnWaveformDataChanged;
        }

        private void WfmDataSourceOnWaveformDataChanged(object sender, EventArgs e)
        {
            Waveform = _wfmDataSource.WaveformData;
        }

        /// <summary>
        /// Gets or sets the waveform data.
        /// </summary>
        public WFMData Waveform
        {
            get
            {
                return _waveform;
            }

            set
            {
                SetProperty(ref _waveform, value, "Waveform");
            }
        }
    }
}
