/*
 * Controller for retrieving a stored session, with no logic beyond creating its view through the
 * application's view factory.
 */
using ProFit.Application.MVC.Controllers;
namespace ProFit.Application.MVC
{
    public class RetrieveSessionController : Controller<SessionModel, IRetrieveSessionView, RetrieveSessionViewType, AppController>
    {
        #region Constructors

        public RetrieveSessionController(AppController parent)
            : base(parent)
        {
        }

        #endregion Constructors

        #region Methods

        protected override IRetrieveSessionView CreateView(RetrieveSessionViewType viewType)
        {
            return AppController.Instance.ViewFactory.CreateRetrieveSessionView(this);
        }

        #endregion Methods
    }
}
