/*
 * Handler shape taking a sender and UnexpectedExceptionEatenEventArgs, used by
 * IFeatureCommandExecutor's event.
 */
namespace ProFit.Application.FittingLogicCore
{
    public delegate void UnexpectedExceptionEatenEventHandler(object sender, UnexpectedExceptionEatenEventArgs e);
}
