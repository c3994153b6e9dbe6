using System;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// <para>IScalar provides a way for scalar to get and set its value</para>
    /// </summary>
    public interface IScalar<T> : ICloneable where T : struct, IEquatable<T>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the scalar value.
        /// </summary>
        T Value { get; set; }

        #endregion
    }
}
