/*
 * Reports whether the audiogram for a given fitting side is in situ.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews
{
   public interface IIsAudiogramInSituProvider
   {
      bool IsAudiogramInSitu(FittingSide side);
   }
}
