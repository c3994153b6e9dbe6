/*
 * Loads the logical parameter transformation data from a file under the common data path and keeps
 * it after the first read. The file is read by the injected serializer or, by default, by an
 * encrypted data-unit serializer built over GpbSerializer.
 */
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;

namespace PRINOZO.TeldeLia.Parameters.Transformations
{
  public class LogicalTransformationDataProvider : ILogicalTransformationDataProvider
  {
    private readonly ICommonDataPath _commonDataPath;
    private readonly IDirectoryService _directoryService;
    private readonly ISerializer<ParameterTransformationEntity> _serializer;
    private ParameterTransformationEntity _transformations;

    public ParameterTransformationEntity Transformations
    {
      get
      {
        // A null field means nothing has been stored yet, so the file is read on first access. If
        // the serializer returns null, the next access reads the file again.
        if (_transformations == null)
        {
          // Resolves to <common data
          // path>/ParameterTransformations/LogicalParameterTransformations.md.
          string fileName =
            Path.Combine(_commonDataPath.GetCommonDataPath(), "ParameterTransformations",
              "LogicalParameterTransformations.md");

          _transformations = _serializer.DeserializeFromFile(fileName, _directoryService);
        }

        return _transformations;
      }
    }

    public LogicalTransformationDataProvider(
      ICommonDataPath commonDataPath,
      ICategorizedLogger categorizedLogger,
      IDirectoryService directoryService = null,
      ISerializer<ParameterTransformationEntity> serializer = null)
    {
      // The logger is checked even when a serializer is supplied, because the default serializer
      // needs it.
      commonDataPath.ThrowIfNull(nameof(commonDataPath));
      categorizedLogger.ThrowIfNull(nameof(categorizedLogger));

      _commonDataPath = commonDataPath;
      // A null argument falls back to the shared DirectoryService.Common instance.
      _directoryService = directoryService ?? DirectoryService.Common;

      _serializer = serializer ??
                    new DataUnitSerializer<ParameterTransformationEntity>(
                      ParameterTransformationsDataUnitDefinition.Common,
                      new GpbSerializer<ParameterTransformationEntity>(), categorizedLogger).WithEncryption();
    }
  }
}
