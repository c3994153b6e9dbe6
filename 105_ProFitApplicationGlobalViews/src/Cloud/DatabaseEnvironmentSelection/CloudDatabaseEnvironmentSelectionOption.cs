/*
 * Pairs a DatabaseEnvironment value with the text shown for it. ToString returns that text, so a
 * plain list or combo box without an item template displays it.
 */
using ProFit.RemoteProgramming.Data.Enums;

namespace ProFit.Application.GlobalViews.Cloud.DatabaseEnvironmentSelection
{
    public class CloudDatabaseEnvironmentSelectionOption
    {
        public DatabaseEnvironment CloudDatabaseEnvironmentType { get; }
        public string DisplayText { get; }

        public CloudDatabaseEnvironmentSelectionOption(DatabaseEnvironment cloudDatabaseEnvironmentType, string displayText)
        {
            CloudDatabaseEnvironmentType = cloudDatabaseEnvironmentType;
            DisplayText = displayText;
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
