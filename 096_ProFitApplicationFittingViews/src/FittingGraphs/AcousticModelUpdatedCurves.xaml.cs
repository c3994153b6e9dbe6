/*
 * Code-behind for a GraphItemsPanel whose content is declared in XAML; the constructor only loads
 * that markup through InitializeComponent and adds no behavior.
 */
using ProFit.Application.FittingViews.Graphing;
using System.Windows;


namespace ProFit.Application.FittingViews.FittingGraphs
{
   /// <summary>
   /// Interaction logic for AcousticModelUpdatedCurves.xaml
   /// </summary>
   public partial class AcousticModelUpdatedCurves : GraphItemsPanel
   {
      #region Construction

      public AcousticModelUpdatedCurves()
      {
         InitializeComponent();
      }

      #endregion
   }
}
