/*
 * Declares one query that returns a chip type paired with a version.
 */
using System;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IChipIdentificationCommand
  {
    Tuple<ChipType, Version> GetChipIdentifier();
  }
}
