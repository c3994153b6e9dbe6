/*
 * Stores constant providers in a dictionary keyed by the interface each one serves and the target
 * it covers, and returns them by interface type and target. Derived sets register their providers
 * in their constructors, and callers then fetch them with GetConstant. The custom keys hash on
 * type alone and then test targets, so a query can match a stored key whose target differs.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;


namespace PRINOZO.Common.EAModel.Constants.Implementation
{
    public abstract class ConstantSetBase
    {
        private readonly Dictionary<SetKey, IConstantSetProvider> _constants;

        /// <summary>
        /// The count only presizes the dictionary; registering more or fewer providers than this is
        /// still allowed.
        /// </summary>
        public ConstantSetBase(int numberOfConstantClasses)
        {
            _constants = new Dictionary<SetKey, IConstantSetProvider>(numberOfConstantClasses);
        }

        protected void AddClassToConstantsDictionary(IConstantSetProvider constProv)
        {
            var key = new SetDictionaryKey
            {
                Type = constProv.ConstantSetInterface,
                Target = constProv.ConstantTargets,
            };
            // Add throws ArgumentException when a stored key already compares equal, such as a
            // second provider for the same interface whose target passes the overlap test.
            _constants.Add(key, constProv);
        }

        public TConstant GetConstant<TConstant>(ConstantTargets target = ConstantTargets.All)
        {
            var key = new SetQueryKey
            {
                Type = typeof(TConstant),
                Target = target,
            };
            // The indexer throws KeyNotFoundException when no stored key matches. The cast
            // succeeds only if the provider implements TConstant.
            return (TConstant)_constants[key];
        }

        public TConstant GetConstant<TConstant>(SpectrumDefinition definition)
        {
            // One spectrum entry selects Puretone; any other count, including zero or 24, selects
            // Broadband.
            return GetConstant<TConstant>(definition.Count == 1 ? ConstantTargets.Puretone : ConstantTargets.Broadband);
        }

        internal abstract class SetKey
        {
            public Type Type;
            public ConstantTargets Target;
            
            protected abstract bool Equals(SetKey key);

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(obj, this))
                    return true;

                var key = obj as SetKey;

                if (key == null)
                    return false;

                if (Type != key.Type)
                    return false;

                return Equals(key);
            }

            /// <summary>
            /// Hashing on Type alone puts every target of one interface in the same bucket, so
            /// Equals can apply the target rules. Hashing the target as well would stop differing
            /// targets from matching.
            /// </summary>
            public override int GetHashCode()
            {
                return Type.GetHashCode();
            }
        }

        internal class SetDictionaryKey : SetKey
        {
            protected override bool Equals(SetKey key)
            {
                // A stored key with target All equals any key of the same type.
                if (Target == ConstantTargets.All)
                    return true;

                if (key.Target == ConstantTargets.All)
                    return false;

                return (key.Target & Target) != 0;
            }
        }

        internal class SetQueryKey : SetKey
        {
            protected override bool Equals(SetKey key)
            {
                // Compared with a key whose target is All, this always matches; otherwise the two
                // targets must share a flag bit.
                if (key.Target == ConstantTargets.All)
                    return true;

                return (key.Target & Target) != 0;
            }
        }
    }
}
