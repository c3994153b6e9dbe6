using ProFit.Application.MVC;

namespace ProFit.Application.Main
{
    /// <summary>
    /// The counseling tools controller as the application creates it (ProFitController); the sound
    /// environment manager knows the counseling tools by it when they are the top controller.
    /// </summary>
    public class ProFitCounselingToolsController : CounselingToolsController
    {
    }
}
