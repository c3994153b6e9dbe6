namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Gives y for any x from a curve through known points.
    /// </summary>
    public interface IInterpolator
    {
        double Interpolate(double xValue);
    }
}
