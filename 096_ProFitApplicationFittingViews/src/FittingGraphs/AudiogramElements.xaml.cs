/*
 * A graph items panel with XAML-defined content and two boolean switches,
 * IncludeAudiogramThreshold and IncludeUCLMarkers, stored as dependency properties so markup can
 * bind them.
 */
using System.Windows;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
   /// <summary>
   /// Interaction logic for AudiogramElements.xaml
   /// </summary>
   public partial class AudiogramElements : GraphItemsPanel
   {
      #region Properties

      /// <summary>
      /// Registered without property metadata, so it reads false until set.
      /// </summary>
      public static readonly DependencyProperty IncludeAudiogramThresholdProperty =
          DependencyProperty.Register("IncludeAudiogramThreshold", typeof(bool), typeof(AudiogramElements));

      public bool IncludeAudiogramThreshold
      {
         get { return (bool)GetValue(IncludeAudiogramThresholdProperty); }
         set { SetValue(IncludeAudiogramThresholdProperty, value); }
      }

      /// <summary>
      /// Also registered without metadata, so it defaults to false.
      /// </summary>
      public static readonly DependencyProperty IncludeUCLMarkersProperty =
          DependencyProperty.Register("IncludeUCLMarkers", typeof(bool), typeof(AudiogramElements));

      public bool IncludeUCLMarkers
      {
         get { return (bool)GetValue(IncludeUCLMarkersProperty); }
         set { SetValue(IncludeUCLMarkersProperty, value); }
      }

      #endregion

      public AudiogramElements()
      {
         InitializeComponent();
      }
   }
}
