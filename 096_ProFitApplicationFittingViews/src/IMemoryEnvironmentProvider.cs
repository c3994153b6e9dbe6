/*
 * Exposes an event that signals a change of the current memory environment.
 */
using System;

namespace ProFit.Application.FittingViews
{
   public interface IMemoryEnvironmentProvider
   {
      event EventHandler CurrentMemoryEnvironmentChanged;
   }
}
