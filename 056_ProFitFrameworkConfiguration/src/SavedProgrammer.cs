/*
 * Holds one saved programmer's serialized data and type as fixed values, plus a changeable
 * selection flag, as built by MachineConfigurationData from its table rows.
 */
namespace ProFit.Framework.Configuration
{
    public class SavedProgrammer : ISavedProgrammer
    {
        public SavedProgrammer(string serializedData, string programmerType, bool isSelected)
        {
            SerializedData = serializedData;
            ProgrammerType = programmerType;
            IsSelected = isSelected;
        }

        public string SerializedData { get; }

        public string ProgrammerType { get; }
        public bool IsSelected { get; set; }
    }
}
