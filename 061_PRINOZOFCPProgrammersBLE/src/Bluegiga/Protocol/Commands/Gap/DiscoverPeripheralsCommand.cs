/*
 * Starts a peripheral scan in the given discovery mode and turns each scan-response event into a
 * PeripheralDiscoveredEvent raised through AdvertisementReceived. ScanStarted fires only when the
 * immediate response reports result 0.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    public class DiscoverPeripheralsCommand : AsynchronousCommand<PeripheralDiscoveredEvent>
    {
      
        public event EventHandler<PeripheralDiscoveredEvent> AdvertisementReceived;
        public event EventHandler ScanStarted;

        public DiscoverPeripheralsCommand(byte discoveryMode) : base(
            CommandClassId.GenericAccessProfile, 
            (byte)GapCommand.Discover, 
            true, 
            new HashSet<ValueTuple<CommandClassId, byte>>
            {
                (CommandClassId.GenericAccessProfile, (byte) GapEvent.ScanResponse)
            },
            new ByteRequestPayload(new byte[] { discoveryMode })) { }

        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            resultPayloadIfAny = default;
            var returnValue = response.Payload.ParseIntegerFromSpan(2, true);

            requestSucceeded = returnValue == 0;

            if (requestSucceeded)
            {
                // Handlers run synchronously on the thread that parses the immediate response.
                ScanStarted?.Invoke(this, EventArgs.Empty);
            }

            return returnValue;
        }

        /// <summary>
        /// Every message matching the registered scan-response event is parsed and forwarded to
        /// subscribers; the method returns true with a null final status code each time.
        /// </summary>
        protected override bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage, out PeripheralDiscoveredEvent response, out int? finalStatusCode)
        {
            finalStatusCode = null;
            response = new PeripheralDiscoveredEvent(in eventMessage);
            
            AdvertisementReceived?.Invoke(this, response);
            return true;
        }

    }
}
