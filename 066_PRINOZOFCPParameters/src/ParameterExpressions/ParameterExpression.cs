/*
 * Factory methods build the expression tree that ParameterExpressionEvaluator flattens into
 * parameter keys. Each subclass implements Accept by calling the visitor overload for its own
 * type, so the evaluator chooses its behaviour without type checks. ByName wraps one by-name
 * expression per identifier inside a composite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Parameters.ParameterExpressions
{
    public abstract class ParameterExpression
    {
        public static ParameterExpression All(bool preferVolatileWhenAvailable)
        {
            return new AllParametersExpression(preferVolatileWhenAvailable);
        }

        public static ParameterExpression ByMemory(int memoryIndex)
        {
            return new MemoryParameterExpression(memoryIndex);
        }

        public static ParameterExpression ByMemoryBank(MemoryIdentifier memoryIdentifier)
        {
            if (memoryIdentifier == null)
            {
                throw new ArgumentNullException(nameof(memoryIdentifier));
            }

            // Only the identifier's Name is kept, because the bank expression matches keys by this
            // string.
            return new MemoryBankParameterExpression(memoryIdentifier.Name);
        }

        public static ParameterExpression ByName(IEnumerable<ParameterIdentifier> parameterNames, bool preferVolatileWhenAvailable)
        {
            // The composite constructor copies the lazy Select into its list, so each identifier
            // is wrapped exactly once. A null sequence makes Select throw instead of producing an
            // empty composite.
            return new CompositeParameterExpression(parameterNames.Select(n => new ByNameParameterExpression(n, preferVolatileWhenAvailable)));
        }

        /// <summary>
        /// Internal, so visitors outside this assembly cannot walk the tree.
        /// </summary>
        internal abstract void Accept<TContext>(IParameterExpressionVisitor<TContext> visitor, TContext context);
    }
}
