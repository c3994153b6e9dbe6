/*
 * Code-behind for a graph items panel that adds a bindable Strings dependency property holding an
 * array of texts.
 */
using System.Windows;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public partial class Watermark : GraphItemsPanel
    {
        public Watermark()
        {
            InitializeComponent();
        }

        public string[] Strings
        {
            get { return (string[])GetValue( StringsProperty ); }
            set { SetValue( StringsProperty, value ); }
        }

        /// <summary>
        /// Registered without metadata, so Strings defaults to null.
        /// </summary>
        public static readonly DependencyProperty StringsProperty =
            DependencyProperty.Register( "Strings", typeof( string[] ), typeof( Watermark ) );
    }
}
