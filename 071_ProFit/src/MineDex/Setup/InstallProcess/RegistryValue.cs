/*
 * Holds one registry value entry from an item's RegistryEntries XML; InstallItem fills Name and
 * Value with empty strings when those attributes are missing. ToString joins all five fields into
 * one labelled line.
 */
using System.Text;
using Microsoft.Win32;

namespace ProFit.Setup.InstallProcess;

public class RegistryValue
{
    public string Root { get; set; }

    public string Key { get; set; }

    public string Name { get; set; }

    public string Value { get; set; }

    public RegistryValueKind ValueKind { get; set; }

    public override string ToString()
    {
        var buffer = new StringBuilder();
        buffer.Append("Registry Value Entry, Root:");
        buffer.Append(Root);
        buffer.Append(", Key:");
        buffer.Append(Key);
        buffer.Append(", Name:");
        buffer.Append(Name);
        buffer.Append(", Value:");
        buffer.Append(Value);
        buffer.Append(", Type:");
        buffer.Append(ValueKind.ToString());
        return buffer.ToString();
    }
}
