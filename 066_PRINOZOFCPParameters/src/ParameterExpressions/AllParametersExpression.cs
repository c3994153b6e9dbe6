/*
 * Selects every mirrored parameter in the map. The evaluator adds one key per pair, chosen by
 * whether volatile or non-volatile is preferred.
 */
namespace PRINOZO.FCP.Parameters.ParameterExpressions
{
    public class AllParametersExpression : ParameterExpression
    {
        public readonly bool PreferVolatileWhenAvailable;

        public AllParametersExpression(bool preferVolatileWhenAvailable)
        {
            PreferVolatileWhenAvailable = preferVolatileWhenAvailable;
        }

        internal override void Accept<TContext>(IParameterExpressionVisitor<TContext> visitor, TContext context)
        {
            visitor.Visit(this, context);
        }
    }
}
