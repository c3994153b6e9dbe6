/*
 * Selects one parameter by its identifier. The evaluator looks the name up in the parameter map
 * and adds that pair's key, preferring volatile or non-volatile as the flag says.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Parameters.ParameterExpressions
{
    public class ByNameParameterExpression : ParameterExpression
    {
        public readonly ParameterIdentifier Name;

        public readonly bool PreferVolatileWhenAvailable;

        public ByNameParameterExpression(ParameterIdentifier name, bool preferVolatileWhenAvailable)
        {
            Name = name;
            PreferVolatileWhenAvailable = preferVolatileWhenAvailable;
        }

        internal override void Accept<TContext>(IParameterExpressionVisitor<TContext> visitor, TContext context)
        {
            visitor.Visit(this, context);
        }
    }
}
