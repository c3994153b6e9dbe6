/*
 * Assembles the full prescription argument string in this order: target and language type keys,
 * the Fitting flags, then the Assessment's age and per-side audiometry. Prescription keeps
 * references to one Fitting, one Assessment and the ordered side list. It passes that list to
 * Assessment.generate, so only the listed sides are written.
 */
using Gallavia.Audiometry;
using System;
using System.Collections.Generic;

namespace Gallavia.Speechmap
{
    public class Prescription
    {
        public readonly Fitting _fitting;
        public readonly ITarget _target;
        ILanguageType _languagetype;
        private List<ISide> _sides;
        public readonly Assessment     _assessment;

        /// <summary>
        /// Forwards age and both audiometries unchanged to the Assessment constructor; any of the
        /// three may be null.
        /// </summary>
        public static Assessment Assessment // Alternate way to create object
            (
              Assessment.Age age = null
            , Audiometry left = null
            , Audiometry right = null
            )
        {
            return new Assessment(age, left, right);
        }

        public Prescription(ITarget target, ILanguageType languagetype, Fitting fitting, Assessment assessment, List<ISide> sides)
        {
            _target = target;
            _languagetype = languagetype;
            _fitting = fitting;
            _assessment = assessment;
            _sides = sides;
        }
        
        public Fitting fitting      {get {return _fitting;}}
        public ITarget target       {get {return _target;}}
        public Assessment assessment       {get {return _assessment;}}
      

        /// <summary>
        /// Target, language type, fitting and assessment must all be non-null, since each is
        /// dereferenced. Example: target "t", language type "l" and an empty Fitting give "-target
        /// t -languagetype l", then seven spaces, then the assessment text.
        /// </summary>
        public string generate(IAudiogramAdapter audiogramAdapter)
        {
            fitting.generate();
            return String.Format(
                            "-target {0} -languagetype {1} {2}{3}"
                            ,   _target.key
                            ,   _languagetype.key
                            ,   _fitting.generate()
                            ,  _assessment.generate(audiogramAdapter, _sides)
                            );

        }
    }

    /// <summary>
    /// Instrument side of a prescription: transducer, per-ear instrument and venting, and binaural
    /// choice, each optional.
    /// </summary>
    public class Fitting
    {
        IInstrument _left;
        IVenting _leftventing;
        IInstrument _right;
        IVenting _rightventing;
        IBinaural _binaural;
        ITransducer _transducer;


        public Fitting(ITransducer transducer = null
            , IInstrument left = null, IVenting leftVenting = null
            , IInstrument right = null, IVenting rightVenting = null
            , IBinaural binaural = null)
        {
            _transducer = transducer;
            _left = left;
            _leftventing = leftVenting;
            _right = right;
            _rightventing = rightVenting;
            _binaural = binaural;
        }

        /// <summary>
        /// All six slots are always in the format, so a null option leaves only its separating
        /// space. A fitting with only transducer "x" gives " -transducer x" plus five trailing
        /// spaces.
        /// </summary>
        public string generate()
        {
            return String.Format
                ( " {0} {1} {2} {3} {4} {5}"
                , _transducer == null? "" : String.Format("-transducer {0}",_transducer.key)
                , _left == null ? "" : String.Format("-leftinstrument {0}", _left.key)
                , _leftventing == null ? "" : String.Format("-leftventing {0}", _leftventing.key)
                , _right == null ? "" : String.Format("-rightinstrument {0}", _right.key)
                , _rightventing == null ? "" : String.Format("-rightventing {0}", _rightventing.key)
                , _binaural == null ? "" : String.Format("-binaural {0}", _binaural.key)

                );
        }

        public IInstrument LeftInstrument                     {get {return _left;}}
        public IInstrument RightInstrument                      {get{return _right;}}
    }
}
