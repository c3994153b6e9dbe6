using System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components.Curves;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Delegate to transform a given input type to an output type with information about which <see cref="Side">
    /// side</see> the input belongs to.
    /// </summary>
    /// <typeparam name="TInput">Object that contains the information to be translated.</typeparam>
    /// <typeparam name="TOutput">Output type resulting from the transformation.</typeparam>
    /// <param name="input">Input object with the information to be transformed.</param>
    /// <param name="side">Object of type <see cref="Side"/> that indicates whether the input corresponds to the right
    /// or left ear.</param>
    /// <returns>An instance of <typeparamref name="TOutput"/> produced from input.</returns>
    public delegate TOutput SideConverter<TInput, TOutput>(TInput input, Side side);

    /// <summary>
    /// Action that lets the client act on the input, passing the information about which
    /// <see cref="Side">side</see> the input belongs to.
    /// </summary>
    /// <typeparam name="TInput">Object that contains the information of the side element.</typeparam>
    /// <param name="input">Input object with the information side element.</param>
    /// <param name="side">Object of type <see cref="Side"/> that indicates whether the input corresponds to the right
    /// or left ear.</param>
    public delegate void SideAction<TInput>(TInput input, Side side);
}
