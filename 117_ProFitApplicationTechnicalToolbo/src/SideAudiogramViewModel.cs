using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// ViewModel that supports the SideAudiogram view
    /// </summary>
    public class SideAudiogramViewModel : ViewModelBase
    {
        /// <summary>
        /// These names double as lookup keys: WriteDisplayedAudiogramToFeature finds each spectrum
        /// by exactly these strings, so renaming one here renames both ends.
        /// </summary>
        private const string UncomfortableLevelString = "UCL";
        private const string AirConductionThresholdsString = "ACL";
        private const string BoneConductionThresholdsString = "BCL";

        private readonly Side _side;
        private readonly IPatientInformationFeature _patientInformationFeature;
        /// <summary>
        /// Audiogram calculated by the audiogram feature for this side
        /// No setter because this should only be updated by the according patient information feature.
        /// </summary>
        private IAudiogram _audiogram;
        /// <summary>
        /// Represents this side in the UI
        /// </summary>
        private SolidColorBrush _foreground;
        /// <summary>
        /// The names of the audiogram frequencies expressed in Hertz as string
        /// </summary>
        private IReadOnlyList<string> _frequencies;

        /// <summary>
        /// List of audiogram spectrum ViewModels that represent the values the user can change in the UI
        /// </summary>
        private List<AudiogramSpectrumViewModel> _spectrums;

        /// <summary>
        /// Loaded on first read and cleared by OnAudiogramChanged, so a changed audiogram is
        /// fetched again only when next needed.
        /// </summary>
        private IAudiogram Audiogram
        {
            get
            {
                if (_audiogram == null)
                {
                    _audiogram = _patientInformationFeature.GetAudiogramForSide(_side);
                }
                return _audiogram;
            }
        }

        /// <summary>
        /// Subscribes to the shared feature, so the instance stays reachable from it until Dispose
        /// unsubscribes.
        /// </summary>
        public SideAudiogramViewModel(IPatientInformationFeature patientInformationFeature, Side side)
        {
            _side = side;
            _patientInformationFeature = patientInformationFeature;
            _patientInformationFeature.AudiogramChanged += OnAudiogramChanged;
        }

        #region IDisposable Support.
        protected override void Dispose(bool disposing)
        {
            _patientInformationFeature.AudiogramChanged -= OnAudiogramChanged;
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Gets the foreground based on the side that this wraps
        /// </summary>
        public SolidColorBrush Foreground
        {
            // Left is dark blue and every other side value is red.
            get { return _foreground ?? (_foreground = _side == Side.Left ? new SolidColorBrush(Colors.DarkBlue) : new SolidColorBrush(Colors.Red)); }
        }

        /// <summary>
        /// Gets the names of the frequencies as string
        /// </summary>
        public IReadOnlyList<string> Frequencies
        {
            get
            {
                if (_frequencies == null)
                {
                    // Invariant culture keeps the frequency labels free of locale-specific digit
                    // grouping.
                    _frequencies =
                        AudiogramSpectrum.SpectrumDefinition.Frequencies.Select(x => x.ToString(System.Globalization.CultureInfo.InvariantCulture)).AsReadOnlyList();
                }
                return _frequencies;
            }
        }

        /// <summary>
        /// Gets the list of ViewModels that represent the values the user can change in the UI
        /// </summary>
        public IReadOnlyList<AudiogramSpectrumViewModel> Spectrums
        {
            get { return _spectrums ?? (_spectrums = CreateSpectrumViewModels()); }
        }

        /// <summary>
        /// This method is used to just update the audiogram that this component needs to the parent's feature.
        /// </summary>
        public void WriteDisplayedAudiogramToFeature()
        {
            // First throws if a name is missing, which cannot happen while
            // CreateSpectrumViewModels builds all three names.
            var targetAudiogram = new Audiogram
            {
                UncomfortableLevel = Spectrums.First(x => x.Name.Equals(UncomfortableLevelString)).ToSpectrum(),
                AirConductionThresholds = Spectrums.First(x => x.Name.Equals(AirConductionThresholdsString)).ToSpectrum(),
                BoneConductionThresholds = Spectrums.First(x => x.Name.Equals(BoneConductionThresholdsString)).ToSpectrum()
            };

            // Any side other than Left is written to the right audiogram.
            if (_side == Side.Left)
            {
                _patientInformationFeature.LeftAudiogram = targetAudiogram;
            }
            else
            {
                _patientInformationFeature.RightAudiogram = targetAudiogram;
            }
        }

        /// <summary>
        /// Creates the list of ViewModels that represent the values the user can change in the UI
        /// </summary>
        /// <returns></returns>
        private List<AudiogramSpectrumViewModel> CreateSpectrumViewModels()
        {
            // A null audiogram still yields three view models, each given a null spectrum.
            return new List<AudiogramSpectrumViewModel>
            {
                new AudiogramSpectrumViewModel(UncomfortableLevelString, Audiogram?.UncomfortableLevel),
                new AudiogramSpectrumViewModel(AirConductionThresholdsString, Audiogram?.AirConductionThresholds),
                new AudiogramSpectrumViewModel(BoneConductionThresholdsString, Audiogram?.BoneConductionThresholds)
            };
        }

        private void OnAudiogramChanged(object sender, AudiogramChangedEventArgs args)
        {
            // Events for the other ear are ignored; clearing both caches makes the next Spectrums
            // read rebuild from the new audiogram.
            if (_side == args.Side)
            {
                _audiogram = null;
                _spectrums = null;
                OnPropertyChanged(nameof(Spectrums));
            }
        }
    }
}
