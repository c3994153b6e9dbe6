using System;

namespace PRINOZO.Common.EAModel.Inputs
{
    /// <summary>
    /// A revision of some data, advanced on each update and compared by value.
    /// </summary>
    public interface IDataRevision : IEquatable<IDataRevision>
    {
        void Update();

        IDataRevision Clone();
    }
}
