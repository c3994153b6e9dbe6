namespace PRINOZO.FCP.Parameters.LogicalCommands.Strategies
{
    using System;
    using System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.LogicalModel;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
    using static System.FormattableString;

    /// <summary>
    /// Provides methods for selecting read commands given a collection of parameter bit indices.
    /// The selection process is optimized to minimize the number of transactions given a target maximum payload.
    /// </summary>
    public class SmallestTransactionReadCommandSelectionStrategy : IReadCommandSelectionStrategy
    {
        private readonly IReadOnlyCollection<IReadLogicalParametersCommandFactory> _supportedCommands;
        /// <summary>
        /// Must be positive, because every packet count divides by it. Unlike the sibling strategy,
        /// this constructor does not validate it.
        /// </summary>
        private readonly int _maximumPayloadSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmallestTransactionReadCommandSelectionStrategy"/> class.
        /// </summary>
        /// <param name="supportedCommands">The command factories to select from when creating read commands.</param>
        /// <param name="maximumPayloadSize">The maximum payload size of the commands.</param>
        public SmallestTransactionReadCommandSelectionStrategy(IReadOnlyCollection<IReadLogicalParametersCommandFactory> supportedCommands, int maximumPayloadSize = 512)
        {
            _supportedCommands = supportedCommands.ThrowIfNullOrEmpty(nameof(supportedCommands));
            _maximumPayloadSize = maximumPayloadSize;
        }

        /// <summary>
        /// Selects a command factory from a collection of read commands that is most compatible with the specified parameter elements.
        /// </summary>
        /// <param name="elementsToRead">The elements that will be furnished by the command.</param>
        /// <param name="contextProperties">The context properties in which the parameters were encountered.</param>
        /// <returns>The selected command factory.</returns>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="elementsToRead"/> is not compatible with the command.</exception>
        public IReadLogicalParametersCommandFactory GetCompatibleReadCommand(IReadOnlyList<ElementKey> elementsToRead, IContextProperties contextProperties)
        {
            IReadLogicalParametersCommandFactory candidateFactory = null;

            int candidateTransactionCount = int.MaxValue;
            int candidateRequestByteCount = int.MaxValue;
            int candidateEffectiveByteCount = int.MinValue;

            // The loop keeps the factory with the fewest transactions. On a tie it prefers more
            // effective bytes, then a smaller request. If everything is still equal, the earlier
            // factory in enumeration order is kept.
            foreach (var commandFactory in _supportedCommands)
            {
                if (commandFactory.IsCommandCompatibleWith(elementsToRead))
                {
                    var requestByteCount = commandFactory.CalculateRequestByteCount(elementsToRead);
                    var responseByteCount = commandFactory.CalculateResponseByteCount(elementsToRead, contextProperties);

                    var effectiveByteCount = commandFactory.CalculateEffectiveByteCount(elementsToRead, contextProperties);

                    // Request and response are split into packets separately and the counts are
                    // added. With a 512-byte limit, a 10-byte request and a 1025-byte response
                    // cost 1 + 3 = 4 transactions.
                    var transactionCount = CalculatePacketCount(requestByteCount, _maximumPayloadSize) + CalculatePacketCount(responseByteCount, _maximumPayloadSize);

                    // The `<=` lets equal transaction counts through to the tie-break below. A
                    // strictly smaller count replaces the candidate outright.
                    if (transactionCount <= candidateTransactionCount)
                    {
                        if (transactionCount < candidateTransactionCount)
                        {
                            candidateFactory = commandFactory;
                            candidateTransactionCount = transactionCount;
                            candidateRequestByteCount = requestByteCount;
                            candidateEffectiveByteCount = effectiveByteCount;
                        }
                        else
                        {
                            // Candidate effective bytes start at int.MinValue, so the first
                            // compatible factory always wins one of these two branches.
                            if (effectiveByteCount > candidateEffectiveByteCount)
                            {
                                candidateFactory = commandFactory;
                                candidateRequestByteCount = requestByteCount;
                                candidateEffectiveByteCount = effectiveByteCount;
                            }
                            else if (effectiveByteCount == candidateEffectiveByteCount && candidateRequestByteCount > requestByteCount)
                            {
                                candidateFactory = commandFactory;
                                candidateRequestByteCount = requestByteCount;
                                candidateEffectiveByteCount = effectiveByteCount;
                            }
                        }
                    }
                }
            }

            // Reached only when no supported factory reports itself compatible with the elements.
            if (candidateFactory == null)
            {
                throw new ArgumentOutOfRangeException(nameof(elementsToRead), Invariant($"None of the given command factories can read these elements: {string.Join(Environment.NewLine, elementsToRead)}."));
            }

            return candidateFactory;
        }

        private static int CalculatePacketCount(int byteCount, int maximumPacketSize)
        {
            // Add 1 for any remainder because integer division rounds down.
            return (byteCount / maximumPacketSize) + (byteCount % maximumPacketSize > 0 ? 1 : 0);
        }
    }
}
