/*
 * Identifies one speech measurement by kind and side. Srt and Wr percent have one binaural value
 * each, while Mcl, Ucl and Wr presentation level have binaural left and right values.
 */
namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    public enum SpeechType
    {
        MclLeft,
        MclRight,
        MclBinLeft,
        MclBinRight,
        UclLeft,
        UclRight,
        UclBinLeft,
        UclBinRight,
        SrtLeft,
        SrtRight,
        SrtBin,
        WrLeft,
        WrRight,
        WrBin,
        WrPresentationLevelLeft,
        WrPresentationLevelRight,
        WrPresentationLevelBinLeft,
        WrPresentationLevelBinRight
    }
}
