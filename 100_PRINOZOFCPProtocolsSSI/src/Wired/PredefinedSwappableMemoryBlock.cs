namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Provides the names and identifiers for predefined swappable memory blocks used by most applications.
    /// </summary>
    public class PredefinedSwappableMemoryBlock
    {
        /// <summary>
        /// The public name for the block.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The identifier for the block.
        /// </summary>
        public readonly uint Identifier;
        
        /// <summary>
        /// Each backing field is filled on first access through ThreadSafe.LazyInit, so every
        /// property returns one shared instance from then on.
        /// </summary>
        private static PredefinedSwappableMemoryBlock _systemPublic;
        private static PredefinedSwappableMemoryBlock _calibration;
        private static PredefinedSwappableMemoryBlock _selfCheck;
        private static PredefinedSwappableMemoryBlock _dataLogHistogram;
        private static PredefinedSwappableMemoryBlock _manufacturingDataArea;
        private static PredefinedSwappableMemoryBlock _feedbackCancellationStaticFilters;
        private static PredefinedSwappableMemoryBlock _feedbackCancellationMsgData;
        private static PredefinedSwappableMemoryBlock _feedbackCancellationDataBundle;

        /// <summary>
        /// Initializes a new instance of the <see cref="PredefinedSwappableMemoryBlock"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="identifier">The identifier.</param>
        public PredefinedSwappableMemoryBlock(string name, uint identifier)
        {
            // Name and Identifier are readonly and set only here, so an instance cannot change
            // after it is built.
            Name = name;
            Identifier = identifier;
        }

        /// <summary>
        /// Gets the system public swappable memory block.
        /// </summary>
        public static PredefinedSwappableMemoryBlock SystemPublic
        {
            get
            {
                // Identifier 0. The identifiers run 0 to 7 in declaration order; a new block needs
                // an identifier that does not clash with these.
                return ThreadSafe.LazyInit(ref _systemPublic, () => new PredefinedSwappableMemoryBlock("System Public", 0));
            }
        }

        /// <summary>
        /// Gets the calibration swappable memory block.
        /// </summary>
        public static PredefinedSwappableMemoryBlock Calibration
        {
            get
            {
                return ThreadSafe.LazyInit(ref _calibration, () => new PredefinedSwappableMemoryBlock("Calibration", 1));
            }
        }

        /// <summary>
        /// Gets the self check swappable memory block.
        /// </summary>
        public static PredefinedSwappableMemoryBlock SelfCheck
        {
            get
            {
                return ThreadSafe.LazyInit(ref _selfCheck, () => new PredefinedSwappableMemoryBlock("Self Check", 2));
            }
        }

        /// <summary>
        /// Gets the data log histogram swappable memory block.
        /// </summary>
        public static PredefinedSwappableMemoryBlock DataLogHistogram
        {
            get
            {
                return ThreadSafe.LazyInit(ref _dataLogHistogram, () => new PredefinedSwappableMemoryBlock("Data Log Histogram", 3));
            }
        }

        /// <summary>
        /// Gets the manufacturing data area swappable memory block.
        /// </summary>
        public static PredefinedSwappableMemoryBlock ManufacturingDataArea
        {
            get
            {
                return ThreadSafe.LazyInit(ref _manufacturingDataArea, () => new PredefinedSwappableMemoryBlock("Manufacturing Data Area", 4));
            }
        }

        /// <summary>
        /// Gets the feedback cancellation static filters swappable memory block.
        /// </summary>
        public static PredefinedSwappableMemoryBlock FeedbackCancellationStaticFilters
        {
            get
            {
                return ThreadSafe.LazyInit(ref _feedbackCancellationStaticFilters, () => new PredefinedSwappableMemoryBlock("Feedback Cancellation Static Filters", 5));
            }
        }

        /// <summary>
        /// Gets the feedback cancellation MSG data swappable memory block.
        /// </summary>
        public static PredefinedSwappableMemoryBlock FeedbackCancellationMsgData
        {
            get
            {
                return ThreadSafe.LazyInit(ref _feedbackCancellationMsgData, () => new PredefinedSwappableMemoryBlock("Feedback Cancellation MSG Data", 6));
            }
        }

        /// <summary>
        /// Gets the feedback cancellation data bundle swappable memory block.
        /// </summary>
        public static PredefinedSwappableMemoryBlock FeedbackCancellationDataBundle
        {
            get
            {
                // Identifier 7 has a display name that differs from the property name; the name
                // string is what users see.
                return ThreadSafe.LazyInit(ref _feedbackCancellationDataBundle, () => new PredefinedSwappableMemoryBlock("Feedback Cancellation IFBD Data & MSG Data", 7));
            }
        }
    }
}
