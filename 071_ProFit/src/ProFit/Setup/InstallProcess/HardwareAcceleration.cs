using log4net;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;

namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// Lazily created single instance guarded by a lock.
    /// </summary>
    public class HardwareAcceleration
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(HardwareAcceleration));

        private static HardwareAcceleration instance = null;
        private static readonly object padlock = new object();

        private HardwareAcceleration()
        {
        }

        public static HardwareAcceleration Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new HardwareAcceleration();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Gets the app's current rendering tier.
        /// </summary>
        /// <returns>An Int32 that represents the app's current rendering tier.</returns>
        private int GetRenderingTier()
        {
            // RenderCapability.Tier bit-shifts to get the actual rendering tier
            // see http://msdn.microsoft.com/en-us/library/system.windows.media.rendercapability.tier.aspx
            return (RenderCapability.Tier >> 16);
        }

        /// <summary>
        /// Disables hardware acceleration for the specified Visual.
        /// </summary>
        /// <param name="visual">The visual for which hardware acceleration should be disabled.</param>
        private void DisableHardwareAcceleration(Visual visual)
        {
            // if the visual passed in has nothing to attach to we can't
            // disable HWA for it
            var source = PresentationSource.FromVisual(visual) as HwndSource;
            // A visual not yet shown in a window has no HwndSource, so software rendering cannot
            // be set on it and only a log entry is written.
            if (source != null)
            {
                source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                _log.Info("Disabling HW acceleration");
            }
            else
            {
                _log.Info("Unable to disable HW acceleration");
            }
        }
        
        /// <summary>
        /// Disables hardware acceleration for the window if graphics hardware is at rendering tier 1 or lower.
        /// </summary>
        /// <param name="window">The window to check.</param>
        public bool EnableDisable(Window window)
        {
            // Assumes acceleration is available until the tier check below says otherwise.
            Enabled = true;
            // find out what rendering tier the app is currently running at
            var currentRenderingTier = GetRenderingTier();
            _log.Info("WPF Rendering Tier = " + currentRenderingTier.ToString());

            // if the rendering tier is at Tier 1 or lower
            // there is not enough graphics hardware acceleration available
            if (currentRenderingTier <= 1)
            {
                // Turn HW acceleration off
                _log.Info("Disabling HW Acceleration for the Main UI");
                DisableHardwareAcceleration(window);

                // Send a message to our main program that we aren't using graphics hardware acceleration
                // The main form checks this and hides some animations.
                Enabled = false;
            }

            return Enabled;
        }

        /// <summary>
        /// The flag is static, so every instance shares it, and it keeps the last result of
        /// EnableDisable.
        /// </summary>
        static bool _enabled = false;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
    }
}
