/*
 * Maps an input source to the label used for data tracking; any value other than mouse or keyboard
 * gives an empty string.
 */
namespace ProFit.Controls.General.WPF.InputTracker
{
    public static class InputSourceExtensions
    {
        public static string ToDataTrackingString(this InputSource inputSource)
        {
            return inputSource switch
            {
                InputSource.Mouse => "Mouse Click",
                InputSource.Keyboard => "Keyboard",
                _ => string.Empty
            };
        }
    }
}
