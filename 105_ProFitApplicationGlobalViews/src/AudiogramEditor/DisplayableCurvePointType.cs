/*
 * Point kinds on a curve, including one value for points that are both masked and no-response.
 */
namespace ProFit.Application.GlobalViews.AudiogramEditor
{
    public enum DisplayableCurvePointType
    {
        StandardPoints,
        HiddenPoints,
        MaskedPoints,
        NoResponsePoints,
        MaskedAndNoResponse
    }
}
