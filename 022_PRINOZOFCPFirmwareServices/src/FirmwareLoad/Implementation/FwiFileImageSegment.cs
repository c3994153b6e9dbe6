using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation
{
  using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile;

  /// <summary>
  ///   An <see cref="IImageSegmentDefinition" /> for <see cref="IFwiFirmwareImage" /> image segments.
  /// </summary>
  public class FwiFileImageSegment : IImageSegmentDefinition
  {
    /// <summary>
    /// Parsed segment entry holding the file name, target memory name, offset and conditions.
    /// </summary>
    private readonly ImageSegment _imageSegment;
    /// <summary>
    /// Base directory that the segment's file name is resolved against.
    /// </summary>
    private readonly string _startingDirectory;
    private readonly IDirectoryService _directoryService;
    private readonly ICategorizedLogger _logger;
    private MemoryIdentifier _targetMemory;

    /// <summary>
    ///   An <see cref="IImageSegmentDefinition" /> for <see cref="IFwiFirmwareImage" /> image segments.
    /// </summary>
    /// <param name="imageSegment">The <see cref="ImageSegment"/>.</param>
    /// <param name="startingDirectory">The starting directory.</param>
    /// <param name="logger">A logger.</param>
    /// <param name="directoryService">A <see cref="IDirectoryService"/>.</param>
    public FwiFileImageSegment(ImageSegment imageSegment, string startingDirectory, ICategorizedLogger logger, IDirectoryService directoryService = null)
    {
      _logger = logger.ThrowIfNull(nameof(logger));
      _imageSegment = imageSegment.ThrowIfNull(nameof(imageSegment));
      // An empty or whitespace directory is rejected here instead of failing later at path
      // combination.
      _startingDirectory = startingDirectory.ThrowIfNullOrWhiteSpace(nameof(startingDirectory));
      // Falls back to the shared directory service when none is injected.
      _directoryService = directoryService ?? DirectoryService.Common;
    }

    /// <inheritdoc />
    public IReadOnlyList<Condition> Conditions => _imageSegment.Conditions ?? Array.Empty<Condition>();

    /// <inheritdoc />
    public MemoryIdentifier TargetMemory
    {
      get
      {
        // The memory lookup runs on first access and is cached, so a bad memory name throws only
        // when TargetMemory is first read.
        if (_targetMemory is null)
        {
          _targetMemory = GetPiccoloMemoryFromFwiString(_imageSegment);
        }

        return _targetMemory;
      }
    }

    /// <inheritdoc />
    public uint StartingOffset => _imageSegment.Offset;

    /// <inheritdoc />
    public Task<IReadOnlyList<byte>> GetImageDataAsync()
    {
      // The file is resolved relative to the starting directory and read again on each call.
      var fileLocation = _directoryService.CombinePath(_startingDirectory, _imageSegment.File);

      if (!_directoryService.FileExists(fileLocation))
      {
        // A missing file throws instead of writing an empty image.
        throw new System.IO.FileNotFoundException("Unable to locate image file.", fileLocation);
      }

      _logger.Debug(FormattableString.Invariant($"Attempting to read file {fileLocation}"));
      // Each line is hex text; lines are decoded in file order and concatenated, so line order is
      // byte order.
      var dataString = _directoryService.ReadAllLines(fileLocation);

      var byteList = new List<byte>();

      // Convert the string to bytes
      foreach (var s in dataString)
      {
        var dataBytes = s.GetBytesFromHexString();

        // Add to the byte list
        byteList.AddRange(dataBytes);
      }

      // The work is synchronous; the task is returned already completed.
      return Task.FromResult(byteList.AsReadOnlyList());
    }
    
    private MemoryIdentifier GetPiccoloMemoryFromFwiString(ImageSegment imageSegment)
    {
      // The fwi file is incorrectly naming the internal and memory simulator eeprom/flash based on the target that it's for:
      // "eeprom" is being used for Musketeer/Pinnochio and "flash" is being used for "Musketeer Flash". 
      // PRINOZO nomenclature is eeprom => on-device EEPROM and flash => Musketeer simulator.
      switch (imageSegment.TargetMemory)
      {
        case "eeprom":
          // The file's "eeprom" maps to the on-device EEPROM.
          return MemoryIdentifier.EzairoEeprom;
        case "flash":
          // The file's "flash" maps to the simulator flash.
          return MemoryIdentifier.EzairoFlash;
        default:
          // Any other name must match a known memory, ignoring case; no match throws
          // InvalidOperationException from First.
          return MemoryIdentifier.All.First(m => m.Name.Equals(_imageSegment.TargetMemory, StringComparison.OrdinalIgnoreCase));
      }
    }
  }
}
