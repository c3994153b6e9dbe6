/*
 * Coordinates curve selection and hover by input level, tagging each call with the side it came
 * from. SetSelectedIndices returns a bool, and two queries report whether focus loss clears
 * selection and whether a curve is fully highlighted.
 */
using ProFit.Framework.Components;
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore;

public interface IWpfGraphicalAdjustmentsMediatorService
{
    bool SetSelectedIndices(CurveInputLevel lvl, List<int> selectedIndices, FittingSide setFromSide);
    void OnMouseEnterCurve(FittingSide setFromSide, CurveInputLevel lvl);
    void OnMouseLeaveCurve(FittingSide setFromSide, CurveInputLevel lvl);
    bool DoesCurveClearSelectionWhenFocusLost(CurveInputLevel lvl);
    bool IsCurveFullyHighlighted(CurveInputLevel lvl);
}
