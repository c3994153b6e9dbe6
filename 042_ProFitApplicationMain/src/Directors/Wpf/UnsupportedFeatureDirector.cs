/*
 * Fills a fitting screen with a translated "not supported" text block under a title supplied by
 * the caller, and reports the screen itself as unsupported.
 */
using System.Windows;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class UnsupportedFeatureDirector : NonGraphFittingScreenDirector
    {
        /// <summary>
        /// The title is stored exactly as passed and is returned unchanged by GetTitle.
        /// </summary>
        private readonly string _Title;

        public UnsupportedFeatureDirector(ProFitFittingController fittingController, string title) : base(fittingController)
        {
            _Title = title;
        }

        protected override string GetTitle() => _Title;

        protected override FrameworkElement CreateLowerContent()
        {
            return CreateFullScreenTextBlock(ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NotSupportedScreen));
        }

        public override bool IsScreenSupported => false;
    }
}
