namespace ProFit.OfficeSystem.PatientBase
{
	using System;

	using ProFit.Framework.Components;

	/// <summary>
	/// Process-wide audiogram for the current patient. It loads on first use and is replaced only
	/// through Reset.
	/// </summary>
	public class PatientBaseAudiogram : OfficeSystemAudiogram
	{
		#region Private Data

		private bool _updateOccurred;
		#endregion Private Data

		/// <summary>
		/// Hide the default constructor.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		private PatientBaseAudiogram()
		{
			// Initialize must run before Fetch so that a failed fetch still leaves a defined,
			// empty audiogram behind.
			Initialize();

			try
			{
				Fetch();
			}
			catch
			{
				// Fetch() will leave NeedsFetch to true to try again later,
				// so just swallow the exception here and check for NeedsFetch when using this instance
			}
		}

		private static PatientBaseAudiogram _instance;

		/// <summary>
		/// The Singleton Instance of the object.
		/// </summary>
		public static PatientBaseAudiogram Instance
		{
			get
			{
				if (_instance == null)
				{
					// Lazy creation is not locked, so two threads racing here could each build and
					// fetch an instance.
					_instance = new PatientBaseAudiogram();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Reset the Singleton instance of the object.
		/// </summary>
		public static void Reset()
		{
			// The next Instance access builds a new object and fetches again, which is how a
			// patient change gets fresh data.
			_instance = null;
		}

		/// <summary>Fetch the data from the data type instance and refresh the console data.</summary>
		[System.Diagnostics.DebuggerNonUserCode]
		public override void Fetch()
		{
            // The create date is captured so that a change can be detected afterwards by
            // comparison, without comparing the audiogram data itself.
            DateTime originalCreateDateUtc = CreateDateUtc;
			try
			{
                BasicLogManager.GetLogger(GetType()).Info("Finding latest PatientBase audiogram");
                ((PatientBaseLibrary)PatientBaseLibrary.Instance).GetLatestAudiogram(this);
                BasicLogManager.GetLogger(GetType()).Info("Done Finding latest PatientBase audiogram");
            }
			catch
			{
				// A failure counts as an update, so listeners learn that the audiogram was
				// cleared.
				_updateOccurred = true;
				ResetAudiogram();
				throw;   //  Allow the exception to propagate up to callers to Fetch
			}
			// A fetch that finds the same record (same create date) raises no change event.
			_updateOccurred = originalCreateDateUtc != CreateDateUtc;
		}


		/// <summary>
		/// Receiving notification that the PatientBase Audiogram object has changed.
		/// </summary>
		public void OnAudiogramChanged()
		{
			/* Mark that we need to fetch the data from the item record.
			 * Indicate that an Audiogram has changed so it can be used by
			 * other modules.
			 */
			NeedsFetch = true;
			try
			{
				Fetch();
			}
			catch (OfficeSystemException)
			{
				// Fetch() will leave NeedsFetch to true to try again later,
				// so just swallow the exception here and check for NeedsFetch when using this instance
			}

			// The event fires only when Fetch saw a different record or failed; a repeat fetch of
			// unchanged data stays silent.
			if (!_updateOccurred)
			{
				return;
			}
			_updateOccurred = false;
			OnAudiogramChanged(new AudiogramChangedEventArgs(ActionChangedType.Update));
		}
	}
}
