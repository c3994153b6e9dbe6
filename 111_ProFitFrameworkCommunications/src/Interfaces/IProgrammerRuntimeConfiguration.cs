/*
 * Carries runtime settings for a programmer; the only member shown is the common data path.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.Interfaces;

public interface IProgrammerRuntimeConfiguration
{
    ICommonDataPath CommonDataPath { get; }
}
