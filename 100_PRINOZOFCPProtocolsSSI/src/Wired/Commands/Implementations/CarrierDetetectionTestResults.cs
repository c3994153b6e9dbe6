/*
 * Holds the two counters from a carrier detection test, detected-carrier events and wakeup pin
 * toggles, stored exactly as given.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public struct CarrierDetetectionTestResults
    {
        public int CarrierDetectedEventCount { get; }

        public int WakeupPinToggleEventCount { get; }

        public CarrierDetetectionTestResults(int carrierDetectedEventCount, int wakeupPinToggleEventCount)
        {
            CarrierDetectedEventCount = carrierDetectedEventCount;
            WakeupPinToggleEventCount = wakeupPinToggleEventCount;
        }
    }
}
