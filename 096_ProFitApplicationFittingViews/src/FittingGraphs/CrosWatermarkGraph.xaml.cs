using System.Windows.Controls;

namespace ProFit.Application.FittingViews.FittingGraphs
{
   /// <summary>
   /// Interaction logic for CrosWatermarkGraph.xaml
   /// </summary>
   public partial class CrosWatermarkGraph : UserControl
   {
      /// <summary>
      /// Only builds the visual tree; the graph content comes from elsewhere.
      /// </summary>
      public CrosWatermarkGraph()
      {
         InitializeComponent();
      }
   }
}
