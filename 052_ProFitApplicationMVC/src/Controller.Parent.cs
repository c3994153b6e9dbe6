using System.Linq;

namespace ProFit.Application.MVC
{
	/// <summary>
	/// Derived from Controller than which requires both a generic parameter (to be used as our Model) and
	/// to implement any type, TParent, which itself derives from the non-generic Controller. 
	/// </summary>
	/// <typeparam name="TModel"></typeparam>
	/// <typeparam name="TParent"></typeparam>
	public abstract class Controller<TModel, TParent> : Controller<TModel>
		where TModel : class
		where TParent : Controller
	{
		/// <summary>
		/// The parent is stored after the model is created in the base constructor, so CreateModel
		/// cannot see Parent.
		/// </summary>
		public Controller(TParent parent) : base()
		{ 
			this._parent = parent;
		}

		public TParent Parent
		{
			get { return this._parent; }
		}

		/// <summary>
		/// Drops the parent reference after the base cleanup, so Parent is null once disposed.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			if (this._parent != null)
			{
				this._parent = default(TParent);
			}
		}

		private TParent _parent;
	}
}
