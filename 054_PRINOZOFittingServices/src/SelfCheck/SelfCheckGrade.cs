using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.Fitting.Services.SelfCheck
{
    /// <summary>
    /// Grade of a self-checked component as the aid reports it; the numbers are the aid's own
    /// (<see cref="SelfCheckGradeDefaultSet"/>).
    /// </summary>
    public enum SelfCheckGrade
    {
        Unknown = SelfCheckGradeDefaultSet.Unknown,
        Bad = SelfCheckGradeDefaultSet.Bad,
        Okay = SelfCheckGradeDefaultSet.Okay,
        Good = SelfCheckGradeDefaultSet.Good,
    }
}
