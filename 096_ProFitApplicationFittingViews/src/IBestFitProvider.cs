using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
   /// <summary>
   /// One overload applies the mode without a side; the other targets one fitting side.
   /// </summary>
   public interface IBestFitProvider
   {
      /// <summary>
      /// Apply a strategy mode to the best fit algorithm
      /// </summary>
      /// <param name="mode">a value describing the behavior of the best fit strategy</param>
      void DoBestFit(BestFitMode mode);

      /// <summary>
      /// Apply a strategy mode to the best fit algorithm
      /// </summary>
      /// <param name="side">the side to target for the best fit</param>
      /// <param name="mode">a value describing the behavior of the best fit strategy</param>
      void DoBestFit(FittingSide side, BestFitMode mode);
   }
}
