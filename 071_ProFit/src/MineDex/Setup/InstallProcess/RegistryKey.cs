/*
 * Holds one registry key entry read from an item's RegistryEntries XML; ToString gives a one-line
 * text form.
 */
using System.Text;

namespace ProFit.Setup.InstallProcess;

public class RegistryKey
{
    public string Root { get; set; }

    public string Key { get; set; }

    public bool Remove { get; set; }

    public override string ToString()
    {
        return new StringBuilder().Append("Registry Key Entry, Root:").Append(Root)
            .Append(", Key:").Append(Key).Append(", Remove:").Append(Remove).ToString();
    }
}
