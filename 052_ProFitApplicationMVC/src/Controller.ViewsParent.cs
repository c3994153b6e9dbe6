/*
 * Adds a parent controller reference to the view-managing controller base and holds it until
 * disposal.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.MVC
{
	public abstract class Controller<TModel, TView, TViewType, TParent> : Controller<TModel, TView, TViewType>
		where TModel : class
		where TView : class, IView
		where TParent : Controller
	{
		public Controller(TParent parent) : base()
		{
            this._parent = parent;
		}

        public TParent Parent
        {
            get { return this._parent; }
        }

        public override void Dispose()
        {
            // The base disposal of views, model and tracked objects runs first, then the parent
            // reference is dropped.
            base.Dispose();

            if (this._parent != null)
            {
                this._parent = default(TParent);
            }
        }

        private TParent _parent;
    }
}
