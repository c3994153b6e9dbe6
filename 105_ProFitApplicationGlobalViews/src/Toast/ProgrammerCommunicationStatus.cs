/*
 * Programmer communication states, from NotConnected and Error through Connecting to instrument
 * connected or disconnected.
 */
namespace ProFit.Application.GlobalViews.Toast
{
    public enum ProgrammerCommunicationStatus { NotConnected, Error, Connecting, InstrumentConnected, InstrumentDisconnected };
}
