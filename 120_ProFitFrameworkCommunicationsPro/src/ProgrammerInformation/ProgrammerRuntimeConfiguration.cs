/*
 * Holds the common data path that programmers are opened with, and rejects a null path when it is
 * constructed.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;

public class ProgrammerRuntimeConfiguration : IProgrammerRuntimeConfiguration
{
    public ICommonDataPath CommonDataPath { get; }

    public ProgrammerRuntimeConfiguration(ICommonDataPath commonDataPath)
    {
        CommonDataPath = commonDataPath.ThrowIfNull(nameof(commonDataPath));
    }
}
