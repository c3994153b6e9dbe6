/*
 * A user control that loads its XAML layout and exposes two integer margins, BottomMargin and
 * TopMargin, as dependency properties that markup or a host can bind or set.
 */
using System.Windows;
using System.Windows.Controls;


namespace ProFit.Application.FittingViews.FittingGraphs
{
   /// <summary>
   /// Interaction logic for AcousticModelUpdatedGraph.xaml
   /// </summary>
   public partial class AcousticModelUpdatedGraph : UserControl
   {
      /// <summary>
      /// Registered as a dependency property so it can be bound and styled; it reads 20 until
      /// something sets it.
      /// </summary>
      public static readonly DependencyProperty BottomMarginProperty =
          DependencyProperty.Register("BottomMargin",
                                      typeof(int),
                                      typeof(AcousticModelUpdatedGraph),
                                      new PropertyMetadata(20));

      public int BottomMargin
      {
         get { return (int)GetValue(BottomMarginProperty); }
         set { SetValue(BottomMarginProperty, value); }
      }

      /// <summary>
      /// Reads 45 until something sets it.
      /// </summary>
      public static readonly DependencyProperty TopMarginProperty =
          DependencyProperty.Register("TopMargin",
                                      typeof(int),
                                      typeof(AcousticModelUpdatedGraph),
                                      new PropertyMetadata(45));

      public int TopMargin
      {
         get { return (int)GetValue(TopMarginProperty); }
         set { SetValue(TopMarginProperty, value); }
      }

      public AcousticModelUpdatedGraph()
      {
         InitializeComponent();
      }
   }
}
