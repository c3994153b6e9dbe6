/*
 * Holds one ear's audiometric curves and renders them as side-prefixed flags for the string that
 * Assessment assembles. The supplied IAudiogramAdapter formats each curve and delimit wraps it in
 * braces. The RECD block is handed off to RECD.generate.
 */
using System;
using Gallavia.Audiometry;

namespace Gallavia.Speechmap
{
    public class Audiometry
    {
        ICurve _hl;
        ICurve _bc;
        ICurve _ucl;
        RECD _recd;
        ICurve _nhlehl;
        ICurve _splthreshold;
        ICurve _splucl;


        public Audiometry
            (
              ICurve hlCurve
            , ICurve bcCurve = null
            , ICurve uclCurve = null
            , RECD recd = null
            , ICurve nhlehl = null
            , ICurve splthreshold = null
            , ICurve splucl = null
            )
        {
            _hl = hlCurve;
            _bc = bcCurve;
            _ucl = uclCurve;
            _recd = recd;
            _nhlehl = nhlehl;
            _splthreshold = splthreshold;
            _splucl = splucl;
        }

        /// <summary>
        /// Appends flags in a fixed order: hl, bc, ucl, RECD, nhlehl. Every flag except hl is
        /// skipped when its value is null. With side key "left" the first flag reads " -lefthl {
        /// ... }".
        /// </summary>
        public string generate(ISide side, IAudiogramAdapter audiogramAdapter)
        {
            string s = "";
            s += String.Format(" -{0}hl {1}", side.key, delimit(audiogramAdapter.generate(_hl)));
            s += _bc == null ? "" : String.Format(" -{0}bc {1}", side.key, delimit(audiogramAdapter.generate(_bc)));
            s += _ucl == null ? "" : String.Format(" -{0}ucl {1}", side.key, delimit(audiogramAdapter.generate(_ucl)));
            s += _recd == null? "" : _recd.generate(side, audiogramAdapter);
            // nhlehl carries no side prefix and is formatted by a new Audiogram.Adapter rather
            // than the adapter passed in.
            s += _nhlehl == null ? "" : String.Format(" -nhlehl {0}", delimit(new Audiogram.Adapter().generate(_nhlehl)));
            return s;
        }
        public ICurve hl                        {get{return _hl;}}
        public ICurve bc                        {get{return _bc;}}
        public ICurve ucl                       {get{return _ucl;}}
        public RECD recd                        {get{return _recd;}}
        public ICurve nhlehl                    {get{return _nhlehl;}}
        public ICurve splthreshold                   {get{return _splthreshold;}}
        public ICurve splucl                    {get{return _splucl;}}



        private string delimit(string audiogramString)
        {
            // Doubled braces are escapes in the format string, so "a b" becomes "{ a b }".
            return String.Format("{{ {0} }}", audiogramString);
        }
    }
}
