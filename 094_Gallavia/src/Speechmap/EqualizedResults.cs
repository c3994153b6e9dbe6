/*
 * Carries three read-only flags for whether the left ear, the right ear and the binaural setup
 * were equalized. They are fixed at construction, which only this assembly can call.
 */
namespace Gallavia.Speechmap
{
    class EqualizedResults : IEqualizedResults
    {
        bool _left_equalized;
        bool _right_equalized;
        bool _binaural_equalized;

        public bool left { get { return _left_equalized; } }
        public bool right { get { return _right_equalized; } }
        public bool binaural { get { return _binaural_equalized; } }

        internal EqualizedResults(bool left, bool right, bool binaural)
        {
            _left_equalized = left;
            _right_equalized = right;
            _binaural_equalized = binaural;
        }
    }
}
