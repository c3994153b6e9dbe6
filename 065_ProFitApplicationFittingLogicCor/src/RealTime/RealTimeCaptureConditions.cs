/*
 * Holds three flags about sound playback and the speech-mapping wizard, fixed at construction with
 * no setters, plus one flag derived from two of them.
 */
namespace ProFit.Application.FittingLogicCore.RealTime;

public class RealTimeCaptureConditions
{
    private bool _isISTSCalibrationSoundPlaying;
    private bool _isISTSUncorrectedSoundPlaying;
    private bool _inSpeechMappingWizard;

    /// <summary>
    /// Parameter order differs from field order: the uncorrected-sound flag comes first, then
    /// calibration, then the wizard flag.
    /// </summary>
    public RealTimeCaptureConditions(bool isISTSUncorrectedSoundPlaying, bool isISTSCalibrationSoundPlaying, bool inSpeechMappingWizard)
    {
        _isISTSUncorrectedSoundPlaying = isISTSUncorrectedSoundPlaying;
            _isISTSCalibrationSoundPlaying = isISTSCalibrationSoundPlaying;
            _inSpeechMappingWizard = inSpeechMappingWizard;
    }

    public bool InSpeechMappingWizard
    {
        get { return _inSpeechMappingWizard; }
    }

        public bool IsISTSUncorrectedSoundPlaying
        {
            get
            {
                return _isISTSUncorrectedSoundPlaying;
            }
    }

        public bool IsISTSCalibrationSoundPlaying
        {
            get
            {
                return _isISTSCalibrationSoundPlaying;
            }
    }
        #region Read-Only Status FLags

        /// <summary>
        /// To denote that any ISTS sounds are playing
        /// </summary>
        public bool IsAnyISTSSoundPlaying
        {
            // True when either ISTS flag is set; for example, uncorrected false and calibration
            // true gives true.
            get
            {
                return IsISTSUncorrectedSoundPlaying || IsISTSCalibrationSoundPlaying;
            }
        }

        #endregion
    }
