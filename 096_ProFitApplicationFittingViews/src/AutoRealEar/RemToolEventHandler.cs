/*
 * Callback signature for events raised by a real-ear tool, which passes itself as sender.
 */
namespace ProFit.Application.FittingViews.AutoRealEar
{
	public delegate void RemToolEventHandler(RemTool sender);
}
