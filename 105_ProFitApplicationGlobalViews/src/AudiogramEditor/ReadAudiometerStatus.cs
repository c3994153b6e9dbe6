/*
 * Outcome of an audiometer read: Success or Failed.
 */
namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    public enum ReadAudiometerStatus
    {
        Success,
        Failed,
    }
}
