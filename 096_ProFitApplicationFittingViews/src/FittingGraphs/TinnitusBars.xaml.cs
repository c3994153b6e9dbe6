/*
 * Code-behind for a graph items panel that loads its markup and adds bindable border style, legend
 * brush and legend text properties.
 */
using System.Windows;
using System.Windows.Media;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public partial class TinnitusBars : GraphItemsPanel
    {
        public TinnitusBars()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null by default. The wrapper only forwards to GetValue and SetValue, so a binding that
        /// sets the value bypasses it, and any logic added here would not run.
        /// </summary>
        public Style BorderStyle
        {
            get { return (Style)GetValue( BorderStyleProperty ); }
            set { SetValue( BorderStyleProperty, value ); }
        }

        public static readonly DependencyProperty BorderStyleProperty =
            DependencyProperty.Register( "BorderStyle",
                                         typeof( Style ),
                                         typeof( TinnitusBars ),
                                         new PropertyMetadata( null ) );

        /// <summary>
        /// Like BorderStyle, the brush and the text default to null until they are set or bound.
        /// </summary>
        public Brush LegendBrush
        {
            get { return (Brush)GetValue( LegendBrushProperty ); }
            set { SetValue( LegendBrushProperty, value ); }
        }

        public static readonly DependencyProperty LegendBrushProperty =
            DependencyProperty.Register( "LegendBrush",
                                         typeof( Brush ),
                                         typeof( TinnitusBars ),
                                         new PropertyMetadata( null ) );

        public string LegendText
        {
            get { return (string)GetValue( LegendTextProperty ); }
            set { SetValue( LegendTextProperty, value ); }
        }

        /// <summary>
        /// LegendText holds a plain string, so any translation has to happen before it is assigned.
        /// </summary>
        public static readonly DependencyProperty LegendTextProperty =
            DependencyProperty.Register( "LegendText",
                                         typeof( string ),
                                         typeof( TinnitusBars ),
                                         new PropertyMetadata( null ) );
    }
}
