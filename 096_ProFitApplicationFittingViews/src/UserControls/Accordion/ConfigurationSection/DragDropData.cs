/*
 * Carries the function being dragged and the gesture it was dragged from. Both are read-only
 * properties set once in the constructor, so one instance describes a single drag operation.
 */
namespace ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection {
	public class DragDropData {
		public DragDropData(GestureViewModel sourceGesture, FunctionViewModel draggedFunction) {
			SourceGesture = sourceGesture;
			DraggedFunction = draggedFunction;
		}

		public GestureViewModel SourceGesture { get; }
		public FunctionViewModel DraggedFunction { get; }
	}
}
