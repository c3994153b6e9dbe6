/*
 * Exposes a single event, CharacteristicChanged, which carries CharacteristicChangedEventArgs.
 */
using System;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IGattCharacteristicChangedNotifier
{
    event EventHandler<CharacteristicChangedEventArgs>
        CharacteristicChanged;
}
