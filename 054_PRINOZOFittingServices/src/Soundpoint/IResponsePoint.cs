using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.Soundpoint
{
    /// <summary>
    /// A 2D location paired with the instrument values that apply there.
    /// </summary>
    public interface IResponsePoint
    {
        DigitalInstrumentValues InstrumentValues { get; }

        Point2D Location { get; }
    }
}
