/*
 * An IEqualizer implementation with no members beyond its parameterless constructor.
 */
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

using Gallavia.Exceptions;
using Gallavia.FittingSystem;

namespace Gallavia.Speechmap {
    internal class Equalizer : IEqualizer {
        public Equalizer() : base() {
        }
    }
}
