/*
 * Builds the list of image segments that apply to a chosen set of conditions. The factory is given
 * an id and a fixed list of segment definitions when it is created. On each request it keeps only
 * the segments whose MeetsConditions check passes, in their original order.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Factory
{
    public class ConditionalImageFactory : IConditionalImageFactory
    {
        private readonly IReadOnlyList<IImageSegmentDefinition> _imageSegmentDefinitions;

        /// <summary>
        /// A blank id or a null list is rejected here, so the filter below never has to check for
        /// null.
        /// </summary>
        public ConditionalImageFactory(string id, IReadOnlyList<IImageSegmentDefinition> imageSegmentDefinitions)
        {
            Id = id.ThrowIfNullOrWhiteSpace(nameof(id));
            _imageSegmentDefinitions = imageSegmentDefinitions.ThrowIfNull(nameof(imageSegmentDefinitions));
        }

        public string Id { get; private set; }

        /// <summary>
        /// The filtering runs synchronously, and the result is wrapped in a task that has already
        /// completed. If no segment matches, the result is an empty list rather than null. What
        /// counts as a match is left entirely to each definition's MeetsConditions.
        /// </summary>
        public Task<IReadOnlyList<IImageSegmentDefinition>> GetImageSegmentDefinitionsForProvidedConditionsAsync(IList<Condition> selectedConditions)
        {
            var conditionalImageSegmentDefinitions = new List<IImageSegmentDefinition>();

            foreach (var image in _imageSegmentDefinitions)
            {
                if (image.MeetsConditions(selectedConditions))
                {
                    conditionalImageSegmentDefinitions.Add(image);
                }
            }

            return Task.FromResult(conditionalImageSegmentDefinitions.AsReadOnlyList());
        }
    }
}
