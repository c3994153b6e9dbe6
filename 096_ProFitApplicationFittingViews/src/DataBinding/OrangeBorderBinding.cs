using System.Windows;

namespace ProFit.Application.FittingViews.DataBinding
{
    /// <summary>
    /// BindingChain: the value a view's orange highlight border follows (the graph display control binds its enabled
    /// state to it), kept on the element for the border's styles to read.
    /// </summary>
    public static class OrangeBorderBinding
    {
        public static readonly DependencyProperty BindingChainProperty =
            DependencyProperty.RegisterAttached("BindingChain", typeof(object), typeof(OrangeBorderBinding), new PropertyMetadata(null));

        public static object GetBindingChain(DependencyObject element) => element.GetValue(BindingChainProperty);

        public static void SetBindingChain(DependencyObject element, object value) => element.SetValue(BindingChainProperty, value);
    }
}
