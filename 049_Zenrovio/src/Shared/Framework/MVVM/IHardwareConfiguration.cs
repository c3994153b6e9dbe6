/*
 * Declares queries for screen count and primary screen size as integers, and for processor speeds
 * and software versions as strings.
 */
using System;

namespace Shared.Framework.MVVM
{
    public interface IHardwareConfiguration
    {
        int GetScreenCount();
        int GetPrimaryScreenHeight();
        int GetPrimaryScreenWidth();
        String GetCPUSpeeds();
        String GetHighestDotNetVersion();
        String GetNoahVersion();
        String GetProHearNetVersion();
        String GetProHear32Version();
    }
}
