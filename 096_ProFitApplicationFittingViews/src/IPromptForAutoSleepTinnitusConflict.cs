/*
 * Reads the auto sleep and tinnitus states and prompts the user to accept enabling either one. An
 * event is raised when the auto sleep prompt is declined.
 */
using System;

namespace ProFit.Application.FittingViews
{
   public interface IPromptForAutoSleepTinnitusConflict
   {
      event EventHandler AutoSleepPromptDeclined;

      bool ShowPromptToAcceptAutoSleepEnable();

      bool IsTinnitusEnabledInAnyMemory();

      bool IsAutoSleepEnabled();

      bool ShowPromptToAcceptTinnitusEnable();
   }
}
