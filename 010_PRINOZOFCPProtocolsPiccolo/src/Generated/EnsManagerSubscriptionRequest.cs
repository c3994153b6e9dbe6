/*
 * Gathers the event subscriptions of one event group and, on commit, sends them to the device in a
 * single subscribe or unsubscribe command. Each counter added with AddSubscription is adjusted on
 * commit. Only the event codes whose count change calls for it are packed into a bitmap mask and
 * sent, and nothing is sent when no code qualifies. If counting or sending throws, the error is
 * logged, every counter is reset and the exception is rethrown. A static helper tests a bitmap
 * against the mask of all values of T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class EnsManagerSubscriptionRequest<T> where T : Enum
    {
        public EnsManagerSubscriptionRequest(SubscribeEventGroupIds groupId, bool subscribe, IEnsSubscribeV1Command subscribeCommand, ICategorizedLogger logger)
        {
            _subscribeCommand = subscribeCommand;
            _logger = logger;
            GroupId = groupId;
            Subscribe = subscribe;
        }
        
        /// <summary>
        /// Counters are kept in the order they are added. A counter added twice is adjusted twice
        /// on commit.
        /// </summary>
        public void AddSubscription(IEnsSubscriptionCounter<T> counter)
        {
            _subscriptionCounters.Add(counter);
        }

        /// <summary>Callers hand in the manager through its event interface; the manager class also counts its subscriptions.</summary>
        public void AddSubscription(object manager) => AddSubscription((IEnsSubscriptionCounter<T>)manager);

        public SubscribeEventGroupIds GroupId { get; }
        public bool Subscribe { get; }
        public bool HasAny => _subscriptionCounters.Any();
        
        public async Task CommitAsync()
        {
            // Declared outside the try so the catch block can log the codes gathered before the
            // failure.
            var eventCodes = new List<T>();
            try
            {
                foreach (var subscriptionCounter in _subscriptionCounters)
                {
                    if (Subscribe)
                    {
                        // On subscribe, a code is sent only when its count becomes 1, so further
                        // subscribers to a code that is already active cause no device command.
                        if (subscriptionCounter.IncrementCount() == 1)
                        {
                            eventCodes.Add(subscriptionCounter.EventCode);
                        }
                    }
                    else
                    {
                        if (subscriptionCounter.DecrementCount(out int remainingCount) == 0 && remainingCount > 0)
                        {
                            eventCodes.Add(subscriptionCounter.EventCode);
                        }
                    }
                }
                
                if (eventCodes.Any())
                {
                    await _subscribeCommand.SubscribeAsync(Subscribe, GroupId, 
                        PiccoloEventSubscriptionExtensionMethods.GetBitmapMaskByEventCodes(eventCodes.ToArray()))
                        .ConfigureAwait(false);
                }
            }
            catch(Exception ex)
            {
                var eventCodesString = string.Join(", ", eventCodes);
                // The logger may be null. In that case nothing is logged, but the counters are
                // still reset and the exception still propagates.
                _logger?.Info($"Error sending EnsSubscribe({Subscribe}, {GroupId}, {eventCodesString})", ex);
                
                // Resets every counter, including those the loop had not reached when the failure
                // happened.
                foreach (var subscriptionCounter in _subscriptionCounters)
                {
                    subscriptionCounter.ResetState();
                }

                throw;
            }
        }

        /// <summary>
        /// Builds a mask from every value of T. Returns true if the bitmap is longer than the mask
        /// or sets any bit the mask lacks; an empty bitmap returns false.
        /// </summary>
        public static bool ContainsInvalidBit(IReadOnlyList<byte> bitmap)
        {
            var allEventCodes = new List<T>();
            foreach (T eventCode in Enum.GetValues(typeof(T)))
			{
				allEventCodes.Add(eventCode);
			}
            var validBitmap = PiccoloEventSubscriptionExtensionMethods.GetBitmapMaskByEventCodes(allEventCodes.ToArray());
            
            if (bitmap.Count > validBitmap.Count)
            {
                return true;
            }
            
            for (var i = 0; i < bitmap.Count; i++)
            {
                // A byte passes only if OR-ing it into the mask byte changes nothing. For example,
                // mask 0x0F with input 0x12 gives 0x1F, so this returns true.
                if ((bitmap[i] | validBitmap[i]) != validBitmap[i])
                {
                    return true;
                }
            }

            return false;
        }
        
        private readonly IEnsSubscribeV1Command _subscribeCommand;
        private readonly ICategorizedLogger _logger;
        private readonly List<IEnsSubscriptionCounter<T>> _subscriptionCounters = new List<IEnsSubscriptionCounter<T>>();
    }
}
