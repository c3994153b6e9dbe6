using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Application.GlobalViews.ProgrammerSelection
{
    /// <summary>
    /// Provides helper methods to create new instances of <see cref="DetectedProgrammerViewModel"/>.
    /// </summary>
    public static class DetectedProgrammerViewModelFactory
    {
        /// <summary>
        /// Creates a new instance of the <see cref="DetectedProgrammerViewModel"/> class and also
        /// requests the firmware version information of the programmer.
        /// </summary>
        /// <returns>
        /// The newly created instance, which might be a <see langword="null"/> reference when there
        /// was an error while retrieving the firmware version information of the detected programmer.
        /// </returns>
        public static async Task<DetectedProgrammerViewModel> GetDetectedProgrammerViewModelAsync(
            IProgrammerInformation programmerInformation, bool isSelected)
        {
            // Any failure here, including while reading the firmware, gives null instead of an
            // exception. Callers must skip null results before adding them to a list.
            try
            {
                if (programmerInformation is IPhysicalProgrammerInformation physicalProgrammerInformation)
                {
                    // Only physical programmers carry firmware, so only they are queried before
                    // the view model is built.
                    await physicalProgrammerInformation
                        .RetrieveFirmwareInformationAsync()
                        .ConfigureAwait(false);
                }

                return new DetectedProgrammerViewModel(programmerInformation, isSelected);
            }
            catch
            {
                return default(DetectedProgrammerViewModel);
            }
        }
    }
}
