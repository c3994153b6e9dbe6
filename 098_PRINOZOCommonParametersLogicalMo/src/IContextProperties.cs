using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalModel
{
    /// <summary>
    /// Sizes and layout of one context, addressed by group, parameter and element index.
    /// </summary>
    public interface IContextProperties : ILogicalParameterContextMetadata
    {
        int ContextSizeInBytes { get; }

        int ContextGroupCount { get; }

        ushort GetParameterCount(int groupIndex);

        ushort GetElementCount(int groupIndex, int parameterIndex);

        int GetGroupSizeInBytes(int groupIndex);

        bool IsGroupCacheable(int groupIndex);

        int GetParameterSizeInBits(int groupIndex, int parameterIndex);

        int GetElementSizeInBits(int groupIndex, int parameterIndex, int elementIndex);
    }
}
