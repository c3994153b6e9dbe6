using System;

namespace ProFit.Application.CounselingTools
{
    //An interface so that different screens can return what commmand classes they support.
    public interface ICommandProvider
    {
        /// <summary>
        /// The key names the command wanted; which keys are recognised is up to each
        /// implementation.
        /// </summary>
        System.Windows.Input.ICommand GetCommand(String key);
    }
}

namespace ProFit.Application.CounselingTools.HearingLossSimulator
{
    /// <summary>
    /// How audiogram points are drawn: as a normal point, as no response, or not at all.
    /// </summary>
    public enum AudiogramPointDisplayType
    {
        Normal,
        NoResponse,
        None
    }
}
