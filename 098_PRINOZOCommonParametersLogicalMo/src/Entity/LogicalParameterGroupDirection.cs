/*
 * Defines the allowed group directions as a string-based enumeration with three shared instances,
 * Output, Input and Bidirectional, each wrapping its own name.
 */
namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    public sealed class LogicalParameterGroupDirection : ComponentFramework.Data.StringEnumerationBase
    {
        public LogicalParameterGroupDirection(string direction)
            : base(direction)
        {
        }

        /// <summary>
        /// Creates an instance without a direction string, through the base type's parameterless
        /// constructor.
        /// </summary>
        public LogicalParameterGroupDirection()
        {
        }

        public static LogicalParameterGroupDirection Output { get; } =
            new LogicalParameterGroupDirection("Output");

        public static LogicalParameterGroupDirection Input { get; } =
            new LogicalParameterGroupDirection("Input");

        public static LogicalParameterGroupDirection Bidirectional { get; } =
            new LogicalParameterGroupDirection("Bidirectional");
    }
}
