/*
 * Selects every parameter key whose memory bank name equals the stored string. The evaluator
 * compares with ==, so the match is exact and ordinal.
 */
using System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Parameters.ParameterExpressions
{
    public class MemoryBankParameterExpression : ParameterExpression
    {
        public string MemoryBank { get; private set; }

        public MemoryBankParameterExpression(string memoryBank)
        {
            // Rejecting null here means the expression always names a bank.
            if (memoryBank == null)
            {
                throw new ArgumentNullException(nameof(memoryBank));
            }
            MemoryBank = memoryBank;
        }

        internal override void Accept<TContext>(IParameterExpressionVisitor<TContext> visitor, TContext context)
        {
            visitor.Visit(this, context);
        }
    }
}
