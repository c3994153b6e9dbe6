namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// This interfaces is used by the Run class to serialize/deserialize
    /// PRINOZO.Fitting.Services.RealTime.RealTimeEventArgs to/from a byte[].
    /// </summary>
    public interface IRealTimeUndoSerializer
    {
        /// <summary>
        /// This method serializes the Run.RealTimeCaptureCollection into a 
        /// byte[] to save space in the undo stack.
        /// </summary>
        /// <param name="realTimeCaptureCollection">The RealTimeCaptureCollection.</param>
        /// <returns>the serialize data as a byte[]</returns>
        byte[] Serialize(RealTimeCaptureCollection realTimeCaptureCollection);

        /// <summary>
        /// This method serializes the Run.RealTimeCaptureCollection from a 
        /// byte[] when getting it back from the undo stack.
        /// </summary>
        /// <param name="serializedRealTimeCaptureCollection">The serialized data.</param>
        /// <returns>the RealTimeCaptureCollection data</returns>
        RealTimeCaptureCollection Deserialize(byte[] serializedRealTimeCaptureCollection);
    }
}
