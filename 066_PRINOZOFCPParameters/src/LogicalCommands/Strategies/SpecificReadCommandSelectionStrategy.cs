namespace PRINOZO.FCP.Parameters.LogicalCommands.Strategies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.LogicalModel;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
    using static System.FormattableString;

    /// <summary>
    /// Provides methods for selecting read commands given a collection of parameter bit indices.
    /// </summary>
    public class SpecificReadCommandSelectionStrategy : IReadCommandSelectionStrategy
    {
        private readonly StrategyFactory _strategyFactory;
        private readonly int _maximumPayloadSize;
        /// <summary>
        /// The setter validates every assignment, including the one made in the constructor. The
        /// field is therefore never null or empty after construction.
        /// </summary>
        private IReadOnlyCollection<IReadLogicalParametersCommandFactory> _permittedCommands;

        /// <summary>
        /// Gets or sets the collection of permitted commands this strategy is allowed to select from.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="value"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is an empty collection.</exception>
        public IReadOnlyCollection<IReadLogicalParametersCommandFactory> PermittedCommands
        {
            get
            {
                return _permittedCommands;
            }

            set
            {
                _permittedCommands = value.ThrowIfNullOrEmpty(nameof(value));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecificReadCommandSelectionStrategy"/> class.
        /// </summary>
        /// <param name="permittedCommands">The permitted commands this strategy is allowed to select from.</param>
        /// <param name="maximumPayloadSize">The maximum payload size of the command.</param>
        /// <exception cref="ArgumentNullException"><paramref name="permittedCommands"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="permittedCommands"/> is an empty collection.</exception>
        public SpecificReadCommandSelectionStrategy(IReadOnlyCollection<IReadLogicalParametersCommandFactory> permittedCommands, int maximumPayloadSize = 512)
            : this(permittedCommands, CreateDefaultStrategy, maximumPayloadSize)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecificReadCommandSelectionStrategy"/> class.
        /// </summary>
        /// <param name="permittedCommands">The permitted commands this strategy is allowed to select from.</param>
        /// <param name="strategyFactory">The delegate used to create <see cref="IReadCommandSelectionStrategy"/> instances given permitted commands.</param>
        /// <param name="maximumPayloadSize">The maximum payload size of the command.</param>
        /// <exception cref="ArgumentNullException"><paramref name="permittedCommands"/> is <c>null</c>. - or - <paramref name="strategyFactory"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="permittedCommands"/> is an empty collection - or - <paramref name="maximumPayloadSize"/> is not a positive whole number.</exception>
        public SpecificReadCommandSelectionStrategy(IReadOnlyCollection<IReadLogicalParametersCommandFactory> permittedCommands, StrategyFactory strategyFactory, int maximumPayloadSize = 512)
        {
            // The collection is checked here and again by the setter. Either check throws for null
            // or empty input.
            PermittedCommands = permittedCommands.ThrowIfNullOrEmpty(nameof(permittedCommands));
            _strategyFactory = strategyFactory.ThrowIfNull(nameof(strategyFactory));
            // Payload sizes below 1 are rejected, so the default strategy built later never
            // divides by zero.
            _maximumPayloadSize = maximumPayloadSize.ThrowIfLessThan(nameof(maximumPayloadSize), 1);
        }

        /// <summary>
        /// Selects the command factory from a collection of read commands that is most compatible with the specified parameter elements.
        /// </summary>
        /// <param name="elementsToRead">The elements that will be furnished by the command.</param>
        /// <param name="contextProperties">The context properties in which the parameters were encountered.</param>
        /// <returns>The selected command factory.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="elementsToRead"/> is not compatible with the command.</exception>
        public IReadLogicalParametersCommandFactory GetCompatibleReadCommand(IReadOnlyList<ElementKey> elementsToRead, IContextProperties contextProperties)
        {
            // With a single permitted command, there is nothing to choose. It is returned if
            // compatible, and the payload size and the strategy factory are never consulted.
            if (PermittedCommands.Count == 1)
            {
                var command = PermittedCommands.Single();
                if (command.IsCommandCompatibleWith(elementsToRead) == false)
                {
                    // This path throws instead of falling back. The single command is the only one
                    // permitted.
                    throw new ArgumentOutOfRangeException(nameof(elementsToRead), Invariant($"The specified command factory, {command.GetType()}, is not compatible with the specified parameter elements."));
                }

                return command;
            }
            else
            {
                // A new strategy is built on every call from the current PermittedCommands.
                // Replacing the collection later takes effect on the next selection.
                return _strategyFactory(PermittedCommands, _maximumPayloadSize).GetCompatibleReadCommand(elementsToRead, contextProperties);
            }
        }

        /// <summary>
        /// This is the default used by the two-argument constructor. It minimises transactions
        /// within the same payload limit.
        /// </summary>
        private static IReadCommandSelectionStrategy CreateDefaultStrategy(IReadOnlyCollection<IReadLogicalParametersCommandFactory> commands, int maximumPayloadSize)
        {
            return new SmallestTransactionReadCommandSelectionStrategy(commands, maximumPayloadSize);
        }

        /// <summary>
        /// Represents a method that creates a <see cref="IReadCommandSelectionStrategy"/>.
        /// </summary>
        /// <param name="permittedCommands">The permitted commands this strategy is allowed to select from.</param>
        /// <param name="maximumPayloadSize">The maximum payload size of the command.</param>
        /// <returns>A constructed instance of <see cref="IReadCommandSelectionStrategy"/>.</returns>
        public delegate IReadCommandSelectionStrategy StrategyFactory(IReadOnlyCollection<IReadLogicalParametersCommandFactory> permittedCommands, int maximumPayloadSize);
    }
}
