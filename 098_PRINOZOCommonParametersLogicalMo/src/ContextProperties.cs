/*
 * Exposes one logical parameter context through index-based queries: counts, byte and bit sizes,
 * and the cacheability of its groups, parameters and elements. Each per-group or per-parameter
 * query first finds the group, then the parameter, by their Index values. It does this with linear
 * scans of the context's dictionaries, which are keyed by Id, so an unknown Index throws
 * ArgumentOutOfRangeException instead of failing a key lookup. The context's total byte size is
 * computed on first request and then reused.
 */
using System;
using System.Linq;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalModel
{
    public class ContextProperties : IContextProperties, ILogicalParameterContextMetadata, ILogicalParameterEntityInstance
    {
        private readonly ILogicalParameterContext _context;

        /// <summary> Size (in bytes) of context.</summary>
        private int? _contextSizeInBytes;

        public ContextProperties(ILogicalParameterContext context)
        {
            _context = context.ThrowIfNull("context");
        }

        public string Name => _context.Name;

        public ushort Index => _context.Index;

        public bool AfsFile => _context.AfsFile;

        public ushort Id => _context.Id;

        /// <summary> Size (in bytes) of context.</summary>
        public int ContextSizeInBytes
        {
            get
            {
                // The size is summed once and cached in the nullable field, so this instance does
                // not pick up later changes to the context's groups.
                if (_contextSizeInBytes == null)
                {
                    _contextSizeInBytes = _context.GetByteCount();
                }

                return (int)_contextSizeInBytes;
            }
        }

        public int ContextGroupCount => _context.Groups.Count;

        public bool IsPersistent => _context.IsPersistent;

        public ushort GetParameterCount(int groupIndex)
        {
            return (ushort)GetGroup(_context, groupIndex).Parameters.Count;
        }

        public ushort GetElementCount(int groupIndex, int parameterIndex)
        {
            return (ushort)GetParameter(_context, groupIndex, parameterIndex).ElementCount;
        }

        public int GetGroupSizeInBytes(int groupIndex)
        {
            return GetGroup(_context, groupIndex).GetByteCount();
        }

        public bool IsGroupCacheable(int groupIndex)
        {
            return GetGroup(_context, groupIndex).Cacheable;
        }

        public int GetParameterSizeInBits(int groupIndex, int parameterIndex)
        {
            // The bit size is the element size times the element count: for example, 16-bit
            // elements with ElementCount 3 give 48.
            return GetParameter(_context, groupIndex, parameterIndex).GetBitCount();
        }

        public int GetElementSizeInBits(int groupIndex, int parameterIndex, int elementIndex)
        {
            var parameter = GetParameter(_context, groupIndex, parameterIndex);
            // Every element of a parameter shares the parameter's SizeInBits, so the element index
            // is only checked against ElementCount and is not otherwise used.
            if (elementIndex >= parameter.ElementCount)
            {
                throw new ArgumentOutOfRangeException(nameof(elementIndex), elementIndex, "Unknown element index.");
            }

            return parameter.Properties.SizeInBits;
        }

        private static ILogicalParameter GetParameter(ILogicalParameterContext context, int groupIndex, int parameterIndex)
        {
            // Matches on Index, not on the Id that keys the Parameters dictionary; if Index values
            // repeat, the first match in enumeration order wins.
            var parameter = GetGroup(context, groupIndex).Parameters.Values.FirstOrDefault(x => x.Index == parameterIndex);
            if (parameter == null)
            {
                throw new ArgumentOutOfRangeException(nameof(parameterIndex), parameterIndex, "Unknown parameter index.");
            }

            return parameter;
        }

        private static ILogicalParameterGroup GetGroup(ILogicalParameterContext context, int groupIndex)
        {
            // Matches on group Index, while the Groups dictionary is keyed by group Id, so every
            // lookup scans all groups.
            Parameters.LogicalModel.Entity.ILogicalParameterGroup group = context.Groups.Values.FirstOrDefault(x => x.Index == groupIndex);
            if (group == null)
            {
                throw new ArgumentOutOfRangeException(nameof(groupIndex), groupIndex, "Unknown group index.");
            }

            return group;
        }
    }
}
