/*
 * Drives the install progress bar and, when allowed, the Windows taskbar progress indicator. The
 * maximum is two fixed page weights plus the summed sizes of every feature in the tree. Step
 * advances a real position by a weight, and FakeStep moves the shown value ahead between real
 * steps. ResetFeatureWeights shrinks the scale when weight is removed. Taskbar updates go through
 * the taskbar object's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Shell;
using ProFit.Setup.Model;
using ProFit.Setup.Translation;
using log4net;

using ProFit.Setup.InstallProcess;
using System.Windows.Threading;

namespace ProFit.Setup.ViewModel
{
    public class ProgressPageViewModel : NotifyPropertyChanged
    {
        private readonly TaskbarItemInfo _taskBarItemInfo;
        private readonly SetupModel _setupModel;
        private readonly ILog _log = LogManager.GetLogger(typeof(ProgressPageViewModel));
        /// <summary>
        /// Holds the last position reached by a real step. FakeStep raises ProgressBarValue beyond
        /// it, and the next Step starts again from here, dropping the fake increments.
        /// </summary>
        private int _realCurrPos = 0;
        private bool _winTaskbarSupported;
        private const int Pages = 2;
        private const int PageWeight = 500;

        public ProgressPageViewModel(SetupModel setupModel, Window mainWnd)
        {
            _setupModel = setupModel;
            _taskBarItemInfo = mainWnd.TaskbarItemInfo;

            Initialize();
        }
        private void Initialize()
        {
            // For example, features sized 300 and 200, one a child of the other, give 500 * 2 +
            // 500 = 1500.
            ProgressBarMaximum = PageWeight * Pages;
            ProgressBarMaximum += GetFeatureWeights(_setupModel.FeatureViewModel.FeatureList);

            _log.Info("ProgressPageView initialized, weight: " + ProgressBarMaximum);

            // Taskbar progress is shown only for a non-silent run where the user is not modifying
            // an existing install.
            _winTaskbarSupported = !ProgramArgumentMode.Instance.UserIsModifyingTheInstall() && !ProgramArgumentMode.Instance.IsSilent;
            _log.Info("ProgresssPageView set");
        }

        /// <summary>
        /// Recursively sums GetSize over the whole feature tree, children included.
        /// </summary>
        private int GetFeatureWeights(List<FeatureItemViewModel> list)
        {
            var w = 0;

            foreach (FeatureItemViewModel fi in list)
            {
                w += fi.GetSize();

                if (fi.HasChildren())
                {
                    w += GetFeatureWeights(fi.FeatureList);
                }
            }

            return w;
        }

        /// <summary>
        /// Removes weight while keeping the same fraction done. For example, value 600 of 1500
        /// (40%) minus 500 gives maximum 1000 and value 600 - 200 = 400, still 40%.
        /// </summary>
        public void ResetFeatureWeights(int lessWeight)
        {
            var lPos = Convert.ToDouble(ProgressBarValue);
            var lMax = Convert.ToDouble(ProgressBarMaximum);
            var lCurrPos = lPos / lMax;
            ProgressBarMaximum = ProgressBarMaximum - lessWeight;
            ProgressBarValue = ProgressBarValue - Convert.ToInt32(Convert.ToDouble(lessWeight) * lCurrPos);
            _realCurrPos = ProgressBarValue;
        }

        private int _progressBarMaximum;
        public int ProgressBarMaximum
        {
            get { return _progressBarMaximum; }
            set
            {
                SetProperty(ref _progressBarMaximum, value, "ProgressBarMaximum");
            }
        }

        private int _progressBarValue;
        public int ProgressBarValue
        {
            // After a cancel the bar reads zero, whatever the stored value is.
            get
            {
                // never return a value below zero or bigger than the maximum
                return Math.Max(0, Math.Min(ProgressBarMaximum, _setupModel.InstallCancelled ? 0 : _progressBarValue));
            }
            set
            {
                if (SetProperty(ref _progressBarValue, value, "ProgressBarValue"))
                {
                    // need to update Value percentage label
                    OnPropertyChanged("Text");
                }
            }
        }

        public string Text
        {
            get
            {
                // The percentage is truncated and clamped to 0–100; for example, 999 of 1500 gives
                // 66.
                var d = Math.Max(0, Math.Min(100, (int)(((double)ProgressBarValue / ProgressBarMaximum) * 100)));
                return string.Format(CultureInfo.CurrentCulture, InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.ProgressBarTextFormat), d);
            }
        }

        /// <summary>
        /// Advances by a page like StepPage, but also puts the taskbar indicator into the error
        /// state.
        /// </summary>
        public void StepPageFailed()
        {
            Step(PageWeight);

            if (_winTaskbarSupported)
            {
                _taskBarItemInfo.Dispatcher.Invoke(() => (_taskBarItemInfo.ProgressState = TaskbarItemProgressState.Error));
            }
        }

        public void StepPage()
        {
            Step(PageWeight);
        }

        public void Step(int weight)
        {
            // Install sizes are fetched lazily and fetched again while the list is still empty.
            if (installSizes == null || installSizes.Count == 0)
                installSizes = _setupModel.GetInstallSizes;

            // currentitem moves to the next size on each step but stops at the last entry, which
            // keeps FakeStep's index within the list.
            if (installSizes.Count > 0 && currentitem < installSizes.Count - 1) 
                currentitem++;

            // don't overhsoot the maximum
            ProgressBarValue = Math.Min(_realCurrPos + weight, ProgressBarMaximum);
            // A negative stored value is pinned to -PageWeight; the getter still shows it as zero.
            if (_progressBarValue < 0)
                _progressBarValue = -PageWeight;
            _realCurrPos = ProgressBarValue;

            if (_winTaskbarSupported)
            {
                _log.Info("Setting WindowsTaskbar");
                // The taskbar gets a non-negative fraction of the maximum; for example, 750 of
                // 1500 gives 0.5.
                var curpos = Math.Max(0, ProgressBarValue);

                _taskBarItemInfo.Dispatcher.Invoke(() =>
                {
                    _taskBarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    _taskBarItemInfo.ProgressValue = curpos / (1.0 * ProgressBarMaximum);
                });
            }
        }
        private List<int> installSizes;
        private int currentitem;

        /// <summary>
        /// Each call adds 1% of the maximum while the value is below the real position plus the
        /// current item's size, minus one step. With maximum 1500, step 15, real position 500 and
        /// item 300, the value climbs until it reaches 785.
        /// </summary>
        public void FakeStep()
        {
            if (installSizes == null)
                installSizes = _setupModel.GetInstallSizes;
            var step = 0.01 * ProgressBarMaximum;
            if (ProgressBarValue < _realCurrPos + installSizes[currentitem] - step)
                ProgressBarValue += Convert.ToInt32(step);
        }
    }
}
