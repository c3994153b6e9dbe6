/*
 * Selects parameters by preset index. The evaluator keeps each key whose map entry has a Preset
 * equal to MemoryIndex, and skips keys with no preset.
 */
namespace PRINOZO.FCP.Parameters.ParameterExpressions
{
    public class MemoryParameterExpression : ParameterExpression
    {
        public int MemoryIndex { get; private set; }

        public MemoryParameterExpression(int memoryIndex)
        {
            MemoryIndex = memoryIndex;
        }

        internal override void Accept<TContext>(IParameterExpressionVisitor<TContext> visitor, TContext context)
        {
            visitor.Visit(this, context);
        }
    }
}
