namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    /// <summary>
    /// What every entity of the logical model (context, group, parameter) carries: its id, its
    /// index within its parent and its name.
    /// </summary>
    public interface ILogicalParameterEntityInstance
    {
        ushort Id { get; }

        ushort Index { get; }

        string Name { get; }
    }
}
