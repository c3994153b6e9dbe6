namespace PRINOZO.FCP.Parameters.ParameterExpressions
{
    /// <summary>
    /// Visits each kind of parameter expression, collecting into a context of its choice.
    /// </summary>
    public interface IParameterExpressionVisitor<in TContext>
    {
        void Visit(CompositeParameterExpression parameterExpression, TContext context);

        void Visit(AllParametersExpression parameterExpression, TContext context);

        void Visit(ByNameParameterExpression parameterExpression, TContext context);

        void Visit(MemoryParameterExpression parameterExpression, TContext context);

        void Visit(MemoryBankParameterExpression parameterExpression, TContext context);
    }
}
