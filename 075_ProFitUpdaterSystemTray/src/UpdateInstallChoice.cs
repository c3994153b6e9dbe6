/*
 * Enumerates the choices a user can make for an installed update. Each member carries a
 * LocalizableDescription attribute whose argument is the translation key for its display text.
 */
namespace ProFitUpdater.SystemTray
{
	/// <summary>
	/// UpdateInstallChoice Enumeration
	/// </summary>
	public enum UpdateInstallChoice
	{
		/// <summary>
		/// The numbers are set explicitly, so reordering the members leaves their integer values
		/// unchanged.
		/// </summary>
		[ProFitUpdater.SystemTray.Translation.LocalizableDescription("Updater_RemindMeNow")]
		Now = 0,
		[ProFitUpdater.SystemTray.Translation.LocalizableDescription("Updater_RemindMeNextTimeProFitIsClosed")]
		AfterInspireCloses = 1,
		[ProFitUpdater.SystemTray.Translation.LocalizableDescription("Updater_RemindMeTomorrow")]
		Tomorrow = 2,
		[ProFitUpdater.SystemTray.Translation.LocalizableDescription("Updater_RemindMeNextWeek")]
		NextWeek = 3,
		[ProFitUpdater.SystemTray.Translation.LocalizableDescription("Updater_SkipThisVersion")]
		SkipThisVersion = 4
	}
}
