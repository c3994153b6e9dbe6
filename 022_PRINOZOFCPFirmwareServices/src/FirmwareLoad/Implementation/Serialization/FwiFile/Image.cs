/*
 * Maps an image element and its image-segment children. It also turns the image into a conditional
 * image factory. Each serialized segment is wrapped in an FwiFileImageSegment that is tied to the
 * directory of the firmware image file. The wrapped list is then handed to the provider together
 * with the image Id.
 */
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Factory;
using YAXLib;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    [YAXSerializeAs("image")]
    public class Image
    {
        [YAXCollection(YAXCollectionSerializationTypes.RecursiveWithNoContainingElement, EachElementName = "image-segment")]
        public ImageSegment[] ImageSegments { get; set; }

        [YAXSerializeAs("id"), YAXAttributeForClass]
        public string Id { get; set; }

        public IConditionalImageFactory GetConditionalImageFactory(
            string fwiFileLocation,
            ICategorizedLogger logger,
            IConditionalImageFactoryProvider conditionalImageFactoryProvider,
            IDirectoryService directoryService = null)
        {
            // A missing directory service falls back to the shared default, but only for resolving
            // the directory here.
            var realDirService = directoryService ?? PRINOZO.Common.Serialization.DirectoryService.Common;
            fwiFileLocation.ThrowIfNullOrWhiteSpace(nameof(fwiFileLocation));

            // The directory path is resolved once, and every segment gets it, so relative segment
            // file names have one common base.
            var realName = realDirService.GetFullDirectoryPath(fwiFileLocation);

            var imageSegmentDefinitions = new List<IImageSegmentDefinition>();

            // The segments are wrapped in file order. Each wrapper receives the caller's
            // directoryService as it was given, which may be null.
            foreach (var imageSegment in ImageSegments)
            {
                imageSegmentDefinitions.Add(
                    new FwiFileImageSegment(
                        imageSegment,
                        realName,
                        logger,
                        directoryService));
            }

            return conditionalImageFactoryProvider.GetConditionalImageFactory(Id, imageSegmentDefinitions);
        }
    }
}
