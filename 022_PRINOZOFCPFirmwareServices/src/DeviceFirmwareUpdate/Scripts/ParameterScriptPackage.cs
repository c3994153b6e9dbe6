/*
 * Collects parameter script elements grouped by opcode and turns them into one byte array.
 * Elements come in through a constructor or AddScriptElement, and both keep a running total of
 * each element's estimated target size. Serialization walks a fixed opcode order: first a
 * high-precedence list, then every other opcode, then the script end opcode. This means the opcode
 * decides where an element lands, while elements under the same opcode keep their insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
  public class ParameterScriptPackage : IParameterScriptPackage
  {
    /// <summary>
    /// Sums EstimatedTargetScriptSizeInBytes, including any end element added at construction. This
    /// is separate from the Length values that size the serialized array.
    /// </summary>
    public int EstimatedTargetImageScriptDataLength { get; private set; }
    public ScriptParameterSet MigrationParameterSetIfAvailable { get; }

    public ParameterScriptPackage()
      : this(null, null, null)
    {
    }

    /// <summary>
    /// Groups elements by opcode into lists that keep input order. For example, A(X), B(Y), C(X)
    /// become X:[A,C] and Y:[B]. A null collection yields a null dictionary, which the main
    /// constructor replaces with an empty one.
    /// </summary>
    public ParameterScriptPackage(IReadOnlyCollection<IParameterScriptElement> scriptElements)
      : this(scriptElements?.GroupBy(x => x.Opcode).ToDictionary(grp => grp.Key, grp => (IList<IParameterScriptElement>)grp.ToList()))
    {
    }

    public ParameterScriptPackage(IDictionary<DfuGetScriptOpcodes, IList<IParameterScriptElement>> scriptElementsDictionary, ScriptParameterSet migrationParameterSetIfAvailable = null, ICategorizedLogger log = null)
    {
      _scriptElementsDictionary = scriptElementsDictionary ?? new Dictionary<DfuGetScriptOpcodes, IList<IParameterScriptElement>>();

      // Every Preservation Script package must have an "End Script" element at the end.
      if (!_scriptElementsDictionary.ContainsKey(DfuGetScriptOpcodes.ScriptEndV1))
      {
        _scriptElementsDictionary[DfuGetScriptOpcodes.ScriptEndV1] = new List<IParameterScriptElement> {new EndScriptElement()};
      }

      _log = log ?? Logger.Common().BindCategory("DFU");
      EstimatedTargetImageScriptDataLength = _scriptElementsDictionary.Sum(list => list.Value.Sum(element => element.EstimatedTargetScriptSizeInBytes));

      MigrationParameterSetIfAvailable = migrationParameterSetIfAvailable;
    }

    public void AddScriptElement(IParameterScriptElement scriptElement)
    {
      // Creates the opcode's list on first use, so an opcode absent at construction still gets a
      // group.
      if (!_scriptElementsDictionary.TryGetValue(scriptElement.Opcode, out var list))
      {
        _scriptElementsDictionary[scriptElement.Opcode] = new List<IParameterScriptElement>();
        list = _scriptElementsDictionary[scriptElement.Opcode];
      }
      list.Add(scriptElement);
      EstimatedTargetImageScriptDataLength += scriptElement.EstimatedTargetScriptSizeInBytes;
    }

    public IReadOnlyList<byte> GetParameterScriptPackageBytes()
    {
      //get the script item data (which occurs after the script header) into the target
      var result = new byte[_scriptElementsDictionary.Sum(opcode => opcode.Value.Sum(ele => ele.Length))];
      // The array is sized from element Length values. The offset then advances by each element's
      // Length, so elements are written back to back in precedence order.
      var indexIntoTargetScript = 0;

      foreach (var opcode in _opcodesInPrecedenceOrder)
      {
        if (_scriptElementsDictionary.TryGetValue(opcode, out var scriptElements))
        {
          foreach (var element in scriptElements)
          {
            element.WriteScriptElementDataBytesToArray(result, indexIntoTargetScript);
            indexIntoTargetScript += element.Length;

            // Log tone commands during Parameter Script generation.
            if (opcode == DfuGetScriptOpcodes.ToneGlideMultiChannel || opcode == DfuGetScriptOpcodes.ToneSteadyStateMultiChannel)
            {
              _log?.Info(element.ToString());
            }
          }
        }
      }

      return result;
    }

    public bool TryGetScriptElementsByOpcode(DfuGetScriptOpcodes opcode, out IReadOnlyCollection<IParameterScriptElement> scriptElements)
    {
      scriptElements = null;
      IList<IParameterScriptElement> scriptElementsList = null;
      // When the opcode has no entry, returns false and leaves the output null. Otherwise it
      // returns a read-only view over the stored list.
      if ((_scriptElementsDictionary?.TryGetValue(opcode, out scriptElementsList) ?? false))
      {
        scriptElements = scriptElementsList.AsReadOnlyCollection();
        return true;
      }

      return false;
    }

    private readonly IDictionary<DfuGetScriptOpcodes, IList<IParameterScriptElement>> _scriptElementsDictionary;
    private readonly ICategorizedLogger _log;

    private static readonly List<DfuGetScriptOpcodes> _highPrecedenceScriptOpcodes = new List<DfuGetScriptOpcodes>
    {
      DfuGetScriptOpcodes.UserConfigurationBlockCrc,
      DfuGetScriptOpcodes.MemorySet32Bit,
      DfuGetScriptOpcodes.RestartCalculationsAndAudio,

      DfuGetScriptOpcodes.Nop,

      DfuGetScriptOpcodes.GetParameterValueAddressAndSize,
      DfuGetScriptOpcodes.WriteParameterValuesWithShifts,
      DfuGetScriptOpcodes.WriteParameterValues,
      DfuGetScriptOpcodes.StartImage
    };
    /// <summary>
    /// Static initializers run in textual order, so _highPrecedenceScriptOpcodes must be declared
    /// above this line. ScriptEndV1 is excluded here so it can be appended exactly once at the end.
    /// </summary>
    private static readonly List<DfuGetScriptOpcodes> _allOtherOpcodes = Enum.GetValues(typeof(DfuGetScriptOpcodes)).Cast<DfuGetScriptOpcodes>().Except(_highPrecedenceScriptOpcodes).Except(new[] { DfuGetScriptOpcodes.ScriptEndV1 }).ToList();
    /// <summary>
    /// The high-precedence opcodes come in their listed order, then the remaining values in
    /// Enum.GetValues order, then ScriptEndV1.
    /// </summary>
    private static readonly List<DfuGetScriptOpcodes> _opcodesInPrecedenceOrder = _highPrecedenceScriptOpcodes.Concat(_allOtherOpcodes).Concat(new[] { DfuGetScriptOpcodes.ScriptEndV1 }).ToList();
  }
}
