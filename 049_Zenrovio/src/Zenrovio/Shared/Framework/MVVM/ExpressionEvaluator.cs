namespace Zenrovio.Shared.Framework.MVVM
{
    /// <summary>
    /// The form that names a property by a lambda over its view model, such as m => m.IsDirty;
    /// SetProperty takes it from inside the property's setter.
    /// </summary>
    public delegate object ExpressionEvaluator<TModel>(TModel model);
}
