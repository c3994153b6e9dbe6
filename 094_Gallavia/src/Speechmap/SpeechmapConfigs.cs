/*
 * Top-level bundle of the available modes, sides and test numbers. The lists are stored and
 * returned by reference, so edits made through a getter change the shared configuration.
 */
using System.Collections.Generic;

namespace Gallavia.Speechmap
{
    class SpeechmapConfigs : ISpeechmapConfigs
    {
        List<IMode> _modes;
        List<ISide> _sides;
        List<ITestNumber> _testnumbers;


        public List<IMode> modes            { get { return _modes; } }
        public List<ISide> sides            { get { return _sides; } }
        public List<ITestNumber> testnumbers { get { return _testnumbers; } }

        internal SpeechmapConfigs(List<IMode> modes, List<ISide> sides, List<ITestNumber> testnumbers)
        {
            _modes = modes;
            _sides = sides;
            _testnumbers = testnumbers;
        }
    }
}
