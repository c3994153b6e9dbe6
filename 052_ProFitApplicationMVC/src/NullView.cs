/*
 * IView with no model or controller that matches no view type, describes itself as "Null View" and
 * only records that it was disposed.
 */
using PRINOZO.Common.ComponentFramework;

namespace ProFit.Application.MVC
{
    internal class NullView : IView
    {
        public object GetModel() { return null; }
        public Controller GetController() { return null; }
        public bool IsViewType(object type)
        {
            return false;
        }

        private bool _IsDisposed;
        public bool IsDisposed
        {
            get { return _IsDisposed; }
        }

        public string GetViewDescription()
        {
            return "Null View";
        }
        public void Dispose()
        {
            _IsDisposed = true;
        }
    }
}
