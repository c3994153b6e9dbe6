/*
 * Matches a parameter in a block against the configured when-filters and decides whether it is
 * filtered and which name it gets. The filters are built from the entities on first use and tried
 * in order; in both public methods the first filter returning true decides the result. Each filter
 * checks its optional version constraint, then block membership, which always takes the then
 * branch, then parameter membership, where an optional block list chooses then or otherwise. If no
 * filter matches, GetParameterName returns the name unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Parameters.FirmwareStructures;

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation;

public class ParameterFilterEntityWrapper
{
    private readonly IEnumerable<ParameterTransformationWhenFilterEntity> _filterEntities;

    private List<WhenFilter> _whenFilters;

    /// <summary>
    /// Built once, on first use, from the entity sequence.
    /// </summary>
    private List<WhenFilter> WhenFilters =>
        _whenFilters ?? (_whenFilters = _filterEntities.Select(f => new WhenFilter(f))
                                                       .ToList());

    private class WhenFilter
    {
        private readonly HashSet<string> _blockIs;
        private readonly HashSet<string> _parameterIs;
        private readonly HashSet<string> _andBlockIs;

        private readonly VersionConstraint _constraint;
        
        private readonly ParameterReturn _thenReturn;
        private readonly ParameterReturn _otherwiseReturn;

        /// <summary>
        /// A null entity yields empty prefix, suffix and rename and a ReturnValue of "empty".
        /// </summary>
        private class ParameterReturn
        {
            private readonly string _renameTo;
            private readonly string _withPrefix;
            private readonly string _withSuffix;

            public readonly string ReturnValue;

            public ParameterReturn(ParameterTransformationThenReturnFilterEntity deserializedFilter)
            {
                if (deserializedFilter is not null)
                {
                    _renameTo = deserializedFilter.RenameTo ?? "";
                    // A blank ReturnValue is treated as "empty".
                    ReturnValue = string.IsNullOrWhiteSpace(deserializedFilter.ReturnValue)
                                      ? "empty"
                                      : deserializedFilter.ReturnValue;
                    _withPrefix = deserializedFilter.WithPrefix ?? "";
                    _withSuffix = deserializedFilter.WithSuffix ?? "";
                }
                else
                {
                    _renameTo = "";
                    ReturnValue = "empty";
                    _withPrefix = "";
                    _withSuffix = "";
                }
            }

            /// <summary>
            /// A non-blank rename takes precedence over prefix and suffix. Example: prefix "X_",
            /// suffix "_1" and parameter "Gain" give "X_Gain_1".
            /// </summary>
            public string Format(string parameter)
            {
                if (!string.IsNullOrWhiteSpace(_renameTo))
                {
                    return _renameTo;
                }

                return
                    FormattableString.Invariant($"{_withPrefix}{parameter}{_withSuffix}");
            }
        }

        public WhenFilter(ParameterTransformationWhenFilterEntity deserializedFilter)
        {
            if(deserializedFilter is null)
            {
                throw new ArgumentNullException(nameof(deserializedFilter), "TransformConfigWhenFilter object cannot be null. Make sure this is not a serialization error");
            }
            // The then-return is always built, so a missing ThenReturn has ReturnValue "empty" and
            // makes ProcessWhen throw when the then branch is taken.
            _thenReturn = new ParameterReturn(deserializedFilter.ThenReturn);
            
            _parameterIs = new HashSet<string>();
            if (deserializedFilter.ParameterIs is not null)
            {
                foreach (var s in deserializedFilter.ParameterIs)
                {
                    _parameterIs.Add(s.Name);
                }
            }
            _blockIs = new HashSet<string>();

            if (deserializedFilter.BlockIs is not null)
            {
                foreach (var s in deserializedFilter.BlockIs)
                {
                    _blockIs.Add(s.Name);
                }
            }
            
            // If absent, the field stays null, which places no block restriction on a parameter
            // match.
            if (deserializedFilter.AndBlockIs is not null)
            {
                _andBlockIs = new HashSet<string>();
                foreach (var s in deserializedFilter.AndBlockIs)
                {
                    _andBlockIs.Add(s.Name);
                }
            }
            
            // With no constraint, the filter applies to every version.
            if (deserializedFilter.VersionConstraintIs is not null)
            {
                _constraint = new VersionConstraint(deserializedFilter.VersionConstraintIs);
            }
            
            // With no otherwise-return, a parameter match outside the listed blocks reports no
            // match.
            if (deserializedFilter.OtherwiseReturn is not null)
            {
                _otherwiseReturn = new ParameterReturn(deserializedFilter.OtherwiseReturn);
            }
        }

        public bool TryGetParameterName(FirmwareConfigurationVersion version, 
                                        string parameter, 
                                        string block, 
                                        out string result)
        {
            result = string.Empty;

            if(_constraint is not null)
            {
                if(!_constraint.IsWithinConstraint(version))
                {
                    return false;
                }
            }
            
            // A block match takes precedence and ignores _parameterIs entirely.
            if (_blockIs.Contains(block))
            {
                return ProcessWhen(parameter, true, out result);
            }
            else if (_parameterIs.Contains(parameter))
            {
                // Example: parameter listed, AndBlockIs {"B1"}, block "B2" gives processThen
                // false, so the otherwise branch decides.
                var processThen = _andBlockIs is null || _andBlockIs.Contains(block);
                
                return ProcessWhen(parameter, processThen, out result);
            }

            return false;
        }

        private bool ProcessWhen(string parameter, 
                                 bool processThen, 
                                 out string result)
        {
            result = null;

            if (processThen)
            {
                // ReturnValue is compared by exact, case-sensitive string.
                if (_thenReturn.ReturnValue == "parameter")
                {
                    result = _thenReturn.Format(parameter);
                    return true;
                }
                else if (_thenReturn.ReturnValue == "empty")
                {
                    throw new InvalidOperationException("'empty' is not a valid value for ThenReturn");
                }
                
                // Any other ReturnValue reports a match while result stays null.
                return true;
            }
            else
            {
                if (_otherwiseReturn is null)
                {
                    return false;
                }

                if (_otherwiseReturn.ReturnValue == "parameter")
                {
                    result = _otherwiseReturn.Format(parameter);
                    return true;
                }
                // "empty" in the otherwise branch means no match, so later filters are still
                // tried.
                if (_otherwiseReturn.ReturnValue == "empty")
                {
                    return false;
                }
                
                return true;
            }
        }
    }

    public ParameterFilterEntityWrapper(IEnumerable<ParameterTransformationWhenFilterEntity> filterEntities)
    {
        _filterEntities = filterEntities;
    }

    public bool CanBeFiltered(FirmwareConfigurationVersion version, string parameter, string block)
    {
        foreach (var p in WhenFilters)
        {
            // The returned name is discarded; a match with a null name still counts as filtered.
            if (p.TryGetParameterName(version, parameter, block, out _))
            {
                return true;
            }
        }
        
        return false;
    }
    
    public string GetParameterName(FirmwareConfigurationVersion version, string parameter, string block)
    {
        foreach (var p in WhenFilters)
        {
            if (p.TryGetParameterName(version, parameter, block, out var renamedOrEmpty))
            {
                // This can be null when the matching filter's ReturnValue is neither "parameter"
                // nor "empty".
                return renamedOrEmpty;
            }
        }

        return parameter;
    }
}
