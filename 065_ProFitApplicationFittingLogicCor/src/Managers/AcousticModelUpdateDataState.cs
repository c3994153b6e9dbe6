/*
 * The acoustic model update data states: none, original cached, or one of the measured variants.
 */
namespace ProFit.Application.FittingLogicCore.Managers;
    
public enum AcousticModelUpdateDataState
{
    None,
    OriginalCached, 
    Measured, 
    MeasuredWithNoUpdate,
    MeasuredAndMatched,
}
