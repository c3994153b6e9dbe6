/*
 * Describes one RECD entry: its type, its earpiece and a raw point list. The type key picks the
 * curve class. generate writes earpiece, type and data flags prefixed with the side key, with the
 * data formatted by the supplied adapter.
 */
using System;
using System.Collections.Generic;
using Gallavia.Audiometry;


namespace Gallavia.Speechmap
{
    public class RECD
    {
        IRECDType _type;
        IRECDEarpiece _earpiece;
        List<IPoint> _recdcurve;

        public RECD(IRECDType type, IRECDEarpiece earpiece, List<IPoint> recdcurve)
        {
            _type = type;
            _earpiece = earpiece;
            _recdcurve = recdcurve;
        }

        public IRECDType recdtype                          {get {return _type;}}
        public IRECDEarpiece recdearpiece                  {get {return _earpiece;}}
        public ICurve recddata                             {get { return recdCurve();} }

        /// <summary>
        /// _type and _earpiece must be non-null. A type key of "wrecd" wraps the points in
        /// AudiogramWide, any other key in Audiogram. With side "right" the flags read "
        /// -rightrecdearpiece", " -rightrecdtype", then " -rightrecddata { ... }".
        /// </summary>
        internal string generate(ISide side,  IAudiogramAdapter audiogramAdapter)
        {
            string s = "";
            ICurve curve = null;
            if (_type.key == "wrecd")
            {
                curve = new AudiogramWide(_recdcurve);
            }
            else
            {
                curve = new Audiogram(_recdcurve);
            }
            s += String.Format(" -{0}recdearpiece {1}", side.key, _earpiece.key);
            s += String.Format(" -{0}recdtype {1}", side.key, _type.key);
            s += String.Format(" -{0}recddata {1}", side.key, delimit(audiogramAdapter.generate(curve)));
            return s;
        }

        /// <summary>
        /// Builds a new curve object on each call, so every read of recddata gets a fresh wrapper
        /// around the same point list.
        /// </summary>
        private ICurve recdCurve()
        {
            ICurve curve = null;
            if (_type.key == "wrecd")
            {
                curve = new AudiogramWide(_recdcurve);
            }
            else
            {
                curve = new Audiogram(_recdcurve);
            }
            return curve;
        }

        private string delimit(string audiogramString)
        {
            return String.Format("{{ {0} }}", audiogramString);
        }
    }
}
