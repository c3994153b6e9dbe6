/*
 * Describes a wired NOAHlink programmer that YAXLib can write to XML and read back, and opens a
 * connection to it. Only members marked YAXSerializableField are stored, including a private type
 * name. The programmer type is rebuilt from that name on every read. Two programmers are equal
 * when the base comparison holds and their COM ports match.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
  /// <summary>
  /// A NOAHlink programmer found on a COM port, known by its name and serial number.
  /// </summary>
  [YAXSerializeAs("Programmer")]
  [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
  public class NoahLinkWiredProgrammer : Programmer, IComPort, IEquatable<NoahLinkWiredProgrammer>
  {
    [YAXSerializableField]
    [YAXSerializeAs("ProgrammerType")]
    private readonly string _programmerTypeName = ProgrammerType.NoahlinkWired.Name;

    public NoahLinkWiredProgrammer(string name, string serialNumber, int comPort)
    {
      Name = name;
      SerialNumber = serialNumber;
      ComPort = comPort;
    }

    /// <summary>
    /// A deserializer needs this to create the object; it then fills the properties through their
    /// private setters.
    /// </summary>
    public NoahLinkWiredProgrammer()
    {
    }

    [YAXSerializableField]
    public string Name { get; private set; }

    [YAXSerializableField]
    public string SerialNumber { get; private set; }

    [YAXSerializableField]
    public int ComPort { get; private set; }

    public override ProgrammerType ProgrammerType => new ProgrammerType(_programmerTypeName);

    public override ProgrammerCommunicationMethods CommunicationType => ProgrammerCommunicationMethods.Wired;

    public override string Serial => SerialNumber;

    public override IProgrammerConnection Open(ICommonDataPath commonDataPath, Logger logger)
    {
      return OpenAsync(commonDataPath, logger).AwaitSynchronously();
    }

    public override async Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger, CancellationToken cancellationToken = default)
    {
      logger.ThrowIfNull(nameof(logger));
      // A null logger throws before any connection is made. The connection is built from Name and
      // SerialNumber.
      return await NoahLinkProgrammerConnection.CreateAsync(Name, SerialNumber, logger.BindCategory(this)).ConfigureAwait(false);
    }

    public override bool Equals(object obj) => Equals(obj as NoahLinkWiredProgrammer);

    /// <summary>
    /// E.g. a base hash of 10 and port 3 give 293. Overflow wraps in the default unchecked context.
    /// </summary>
    public override int GetHashCode() => base.GetHashCode() * 29 + ComPort.GetHashCode();

    /// <summary>
    /// The &amp;&amp; stops ComPort from being read when the base comparison already fails.
    /// </summary>
    public bool Equals(NoahLinkWiredProgrammer other) => base.Equals(other) && ComPort == other.ComPort;
  }
}
