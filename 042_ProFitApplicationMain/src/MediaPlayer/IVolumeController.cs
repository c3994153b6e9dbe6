using System.Security.Cryptography;

namespace ProFit.Application.Main.MediaPlayer
{
    /// <summary>
    /// Interface to define Volume Control Operations
    /// </summary>
    public interface IVolumeController
    {
        /// <summary>
        /// Is Sound Card Valid
        /// </summary>
        bool IsSoundCardValid { get; }
        /// <summary>
        /// Get Master Volume
        /// </summary>
        /// <returns>int value of current master volume</returns>
        int GetMasterVolume();
        /// <summary>
        /// Method to Get AppVolume
        /// </summary>
        /// <returns>int value of current App volume</returns>
        int GetAppVolume();
        /// <summary>
        /// Method to set Master Volume
        /// </summary>
        /// <param name="vVolume">volume</param>
        /// <returns>true if volume set is valid</returns>
        bool SetMasterVolume(int vVolume);
        /// <summary>
        /// Method to set App Volume
        /// </summary>
        /// <param name="vVolume">volume</param>
        /// <returns>true if volume set is valid</returns>
        bool SetAppVolume(int vVolume);

        /// <summary>
        /// Method to Release Volume Control
        /// </summary>
        void ReleaseVolumeControl();
    }
}
