/*
 * Callback signature for a real-ear tool that reports an error along with itself as sender.
 */
namespace ProFit.Application.FittingViews.AutoRealEar
{
	public delegate void RemToolErrorHandler(RemTool sender, RemToolError error);
}
