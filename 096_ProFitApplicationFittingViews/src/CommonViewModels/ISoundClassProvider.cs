/*
 * Exposes a replaceable observable collection of sound class view models for binding.
 */
using System.Collections.ObjectModel;

namespace ProFit.Application.FittingViews.CommonViewModels
{
	public interface ISoundClassProvider
	{
		ObservableCollection<SoundClassViewModel> SoundClasses { get; set; }
	}
}
