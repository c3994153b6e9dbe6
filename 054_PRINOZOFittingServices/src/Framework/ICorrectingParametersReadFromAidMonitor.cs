namespace PRINOZO.Fitting.Services.Framework
{
    /// <summary>
    /// Tells whether the values being committed are corrections of the parameters just read from the aid.
    /// </summary>
    public interface ICorrectingParametersReadFromAidMonitor
    {
        bool AreCorrectingParametersReadFromAid { get; }
    }
}
