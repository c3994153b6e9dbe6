/*
 * Classifies whether the connected aid is the same or a different one; zero, the enum default,
 * means unknown.
 */
namespace ProFit.Framework.Communications.CommunicationsManagers;

public enum InstrumentTransitionState
{
    UnknownTransitionState = 0,
    DifferentAidConnected = 1,
    SameAidConnected = 2,
}
