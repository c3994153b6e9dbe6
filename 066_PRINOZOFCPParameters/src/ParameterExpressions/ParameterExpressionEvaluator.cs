/*
 * Flattens a parameter expression tree into a list of parameter keys by using the parameter map.
 * Evaluate creates one list and passes it down as the visitor context. Each Visit overload appends
 * to that list, and composites recurse into their children in order. The result therefore follows
 * tree order and keeps duplicates when selections overlap. By-name and all-parameter selections
 * give one key per mirrored pair, taking its volatile-preferred or non-volatile-preferred key.
 * Memory and memory-bank selections scan every parameter key in the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.ParameterMapping;

namespace PRINOZO.FCP.Parameters.ParameterExpressions
{
    public class ParameterExpressionEvaluator : IParameterExpressionVisitor<List<ParameterKey>>
    {
        private readonly IParameterMap _parameterMap;

        public ParameterExpressionEvaluator(IParameterMap parameterMap)
        {
            if (parameterMap == null)
            {
                throw new ArgumentNullException(nameof(parameterMap));
            }

            _parameterMap = parameterMap;
        }

        public List<ParameterKey> Evaluate(ParameterExpression parameterExpression)
        {
            var outputKeys = new List<ParameterKey>();
            // Accept dispatches back into the Visit overload that matches the expression's
            // concrete type.
            parameterExpression.Accept(this, outputKeys);
            return outputKeys;
        }

        public void Visit(CompositeParameterExpression parameterExpression, List<ParameterKey> context)
        {
            // Children share the same list, so nesting affects only order and never creates
            // separate results.
            foreach (var c in parameterExpression)
            {
                c.Accept(this, context);
            }
        }

        public void Visit(AllParametersExpression parameterExpression, List<ParameterKey> context)
        {
            // Each mirrored pair contributes exactly one key, so the count matches the number of
            // pairs in the map.
            context.AddRange(_parameterMap.AllMirroredParameterPairs.Select(pair => parameterExpression.PreferVolatileWhenAvailable ? pair.PreferVolatile : pair.PreferNonVolatile));
        }

        public void Visit(ByNameParameterExpression parameterExpression, List<ParameterKey> context)
        {
            var mirroredParameterPair = _parameterMap[parameterExpression.Name];
            if (parameterExpression.PreferVolatileWhenAvailable)
            {
                context.Add(mirroredParameterPair.PreferVolatile);
            }
            else
            {
                context.Add(mirroredParameterPair.PreferNonVolatile);
            }
        }

        public void Visit(MemoryParameterExpression parameterExpression, List<ParameterKey> context)
        {
            // Keys without a preset are skipped. For example, MemoryIndex 2 keeps only keys whose
            // Preset is exactly 2.
            context.AddRange(_parameterMap.AllParameterKeys.Where(key => _parameterMap[key].Preset.HasValue && (_parameterMap[key].Preset.Value == parameterExpression.MemoryIndex)));
        }

        public void Visit(MemoryBankParameterExpression parameterExpression, List<ParameterKey> context)
        {
            // The query is lazy and AddRange enumerates it once.
            var parameterKeyMatches = _parameterMap.AllParameterKeys.Where(k => k.MemoryBank == parameterExpression.MemoryBank);
            context.AddRange(parameterKeyMatches);
        }
    }
}
