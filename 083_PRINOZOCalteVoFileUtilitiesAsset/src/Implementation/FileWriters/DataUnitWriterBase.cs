/*
 * Copies one data unit from a resource embedded in an assembly into an output folder, changing its
 * serialized form along the way. Subclasses name the resource and the output file. WriteDataUnit
 * creates a folder named after the data-unit definition, reads the resource stream with the read
 * serializer, and writes the resulting object with the write serializer. The input stream is
 * disposed before writing begins.
 */
using System.IO;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileWriters
{
    public abstract class DataUnitWriterBase<T> : IDataUnitWriter
    {
        private readonly ISerializer<T> _readSerializer;
        private readonly ISerializer<T> _writeSerializer;
        private readonly IDataUnitDefinition _dataUnitDefinition;
        private readonly IAssemblyService _assemblyService;
        private readonly IDirectoryService _directoryService;

        protected abstract string ResourceName { get; }
        protected abstract string OutputFilename { get; }

        protected DataUnitWriterBase(ISerializer<T> readSerializer, ISerializer<T> writeSerializer,
            IAssemblyService assemblyService, IDirectoryService directoryService, IDataUnitDefinition dataUnitDefinition)
        {
            // Null services fall back to the shared common instances. A null serializer or a null
            // definition throws here, at construction rather than at write time.
            _assemblyService = assemblyService ?? AssemblyService.Common;
            _directoryService = directoryService ?? DirectoryService.Common;

            _readSerializer = readSerializer.ThrowIfNull(nameof(readSerializer));
            _writeSerializer = writeSerializer.ThrowIfNull(nameof(writeSerializer));
            _dataUnitDefinition = dataUnitDefinition.ThrowIfNull(nameof(dataUnitDefinition));
        }

        public void WriteDataUnit(string outputDirectory)
        {
            // For example, an outputDirectory of "out" and a definition named "X" give the folder
            // "out/X", and the output file is placed inside it.
            var outputDataUnit = Path.Combine(outputDirectory, _dataUnitDefinition.Name);
            _directoryService.EnsureDirectoryExists(outputDataUnit);

            T dataUnit;

            // The resource is looked up in the assembly of the runtime subclass (GetType()), not
            // in this base class's assembly, so each subclass resolves the resource names it
            // declares.
            using (var inputStream = _assemblyService
                .GetManifestResourceStream(GetType().Assembly, ResourceName))
            {
                dataUnit = _readSerializer.Deserialize(inputStream);
            }

            _writeSerializer.SerializeToFile(dataUnit, Path.Combine(outputDataUnit, OutputFilename));
        }
    }
}
