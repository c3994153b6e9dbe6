using System;

namespace PRINOZO.Fitting.Services.Soundpoint
{
    /// <summary>
    /// A soundpoint session on one preset: evaluates points, pins one, and closes with or without saving.
    /// </summary>
    public interface ISoundpointSession : IDisposable
    {
        void EvaluateResponsePoint(double x, double y);

        void PinResponsePoint();

        void CloseSession(bool saveToFeature, bool skipAnyReloadOfMemory = false);
    }
}
