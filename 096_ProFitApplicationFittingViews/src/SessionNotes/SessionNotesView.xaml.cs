using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.SessionNotes
{
    /// <summary>
    /// Interaction logic for SessionNotesView.xaml
    /// </summary>
    public partial class SessionNotesView
    {
        public SessionNotesView()
        {
            InitializeComponent();
        }

        // Hides the description editor if you ever drag/drop something outside of it
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Loop over all visible description editors
            foreach (var topicViewModel in TopicItemsControl.Items.Cast<SessionTopicViewModel>().Where(x => x.IsDescriptionEditorVisible))
            {
                // See if the olick didn't occur in the description editor.
                // If it didn't, hide it
                if (WPFUtilities.FindVisualDescendant((FrameworkElement)TopicItemsControl.ItemContainerGenerator.ContainerFromItem(topicViewModel),
                                     x => (x as FrameworkElement)?.Name == "TopicEditor") is FrameworkElement topicEditor 
                    && !topicEditor.IsMouseOver)
                {
                    topicViewModel.IsDescriptionEditorVisible = false;
                }
            }

            // The base call runs last so the event still reaches the child controls after the
            // editors are hidden.
            base.OnPreviewMouseDown(e);
        }
    }
}
