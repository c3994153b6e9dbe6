using System;
using System.Linq;

namespace ProFit.Application.MVC
{
	/// <summary>
	/// Controller base class that derives from the non-generic Controller class. Expects the generic type parameter to have a default ctor.
	/// Provides storage of the Model to be managed by this Controller.
	/// </summary>
	/// <typeparam name="TModel"></typeparam>
	public abstract class Controller<TModel> : Controller where TModel : class
	{
		public Controller()
		{
			// The model is built in the base constructor, before any derived constructor runs, so
			// derived constructors can already use Model.
			this._model = this.CreateModel();
		}

		protected TModel CreateModel()
		{
			// Passing true lets Activator use a non-public parameterless constructor; a TModel
			// without one throws here.
			return (TModel)Activator.CreateInstance(typeof(TModel), true);
		}

		public TModel Model
		{
			get { return this._model; }
		}

		public override void Dispose()
		{
			// Derived cleanup runs first and the model is disposed last, so views can still reach
			// the model while they are being torn down.
			base.Dispose();

			if (this._model != null)
			{
				if (_model is IDisposable)
				{
					((IDisposable)_model).Dispose();
				}

				_model = default(TModel);
			}
		}

		private TModel _model;
	}
}
