/*
 * Event data that carries one integer volume, set once through the constructor and read-only after
 * that.
 */
using System;

namespace ProFit.Application.Main.MediaPlayer
{
    public class VolumeChangedEventArgs : EventArgs
    {
        #region Constructor
        public VolumeChangedEventArgs(int volume)
        {
            Volume = volume;
        }
        #endregion

        #region Public Properties

        public int Volume{ get; private set;}

        #endregion
    }
}
