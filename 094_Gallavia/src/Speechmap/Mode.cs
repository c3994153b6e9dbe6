/*
 * Defines the option catalog behind a Speechmap session. A Mode lists its instruments, stimuli,
 * targets and RECD types and earpieces; an Instrument lists its ventings; a Stimulus lists its
 * levels; a Target lists its transducers, language types and binaural choices. Every option pairs
 * a key with a title: ToString returns the title for display, while Prescription, Fitting and RECD
 * write the key into the generated argument string. Constructors are internal, so only code in
 * this assembly creates options.
 */
using System.Collections.Generic;

namespace Gallavia.Speechmap
{
    /// <summary>
    /// Root of one branch of the option tree. Its child lists are held by reference, so a list
    /// passed in or assigned later is shared with the caller, not copied.
    /// </summary>
    class Mode: IMode
    {
        string _key;
        string _title;
        List<IInstrument> _instruments;
        List<IStimulus> _stimuli;
        List<ITarget> _targets;
        List<IRECDType> _recdtypes;
        List<IRECDEarpiece> _recdearpieces;

        /// <summary>
        /// Returns the title, so a mode shows by its title wherever it is turned into text; a null
        /// title yields null.
        /// </summary>
        public override string ToString()
        {
            return _title;
        }
        public string key       {get{return _key;}}
        public string title     {get{return _title;}}
        
        /// <summary>
        /// The setters let child lists be replaced after construction. Code still holding the old
        /// list keeps seeing the old options.
        /// </summary>
        public List<IInstrument> instruments { get {return _instruments;} set{_instruments = value;}}
        public List<IStimulus> stimuli       { get { return _stimuli; } set { _stimuli = value; } }
        public List<ITarget> targets         { get { return _targets; } set { _targets = value; } }
        public List<IRECDType> recdtypes    { get { return _recdtypes; } set { _recdtypes = value; } }
        public List<IRECDEarpiece> recdearpieces { get { return _recdearpieces; } set { _recdearpieces = value; } }

      
        internal Mode(string key, string title, List<IInstrument> instruments
            , List<IStimulus> stimuli, List<ITarget> targets, List<IRECDType> recdtypes, List<IRECDEarpiece> recdearpieces )
        {
            _key = key;
            _title = title;
            _instruments = instruments;
            _stimuli = stimuli;
            _targets = targets;
            _recdtypes = recdtypes;
            _recdearpieces = recdearpieces;
        }
    }

    /// <summary>
    /// Instrument choice whose key becomes the -leftinstrument or -rightinstrument value in
    /// Fitting.generate. Its ventings list holds the venting options offered with it.
    /// </summary>
    class Instrument: IInstrument
    {
        string _key;
        string _title;
        List<IVenting> _ventings;


        public override string ToString()
        {
            return _title;
        }
        public string key { get { return _key; } }
        public string title { get { return _title; } }
        public List<IVenting> ventings { get { return _ventings; } set { _ventings = value;} }


        internal Instrument(string key, string title, List<IVenting> ventings)
        {
            _key = key;
            _title = title;
            _ventings = ventings;
        }

    }
    
    /// <summary>
    /// Venting option; Fitting writes its key after -leftventing or -rightventing.
    /// </summary>
    class Venting : IVenting
    {
        string _key;
        string _title;
      
        public override string ToString()
        {
            return _title;
        }
        public string key { get { return _key; } }
        public string title { get { return _title; } }
        
        internal Venting(string key, string title)
        {
            _key = key;
            _title = title;
        }

    }

    /// <summary>
    /// Key/title pair for a test number option, held in SpeechmapConfigs.testnumbers.
    /// </summary>
    class TestNumber : ITestNumber
    {
        string _key;
        string _title;

        public override string ToString()
        {
            return _title;
        }
        public string key { get { return _key; } }
        public string title { get { return _title; } }

        internal TestNumber(string key, string title)
        {
            _key = key;
            _title = title;
        }

    }
    /// <summary>
    /// Stimulus option together with the levels that may be chosen with it; the setter can replace
    /// the levels list.
    /// </summary>
    class Stimulus : IStimulus
    {
        string _key;
        string _title;
        List<ILevel> _levels;

        public override string ToString()
        {
            return _title;
        }
        public string key                   { get { return _key; } }
        public string title                 { get { return _title; } }
        public List<ILevel> levels          { get { return _levels; } set { _levels = value;} }


        internal Stimulus(string key, string title, List<ILevel> levels)
        {
            _key = key;
            _title = title;
            _levels = levels;
        }

    }
    
    /// <summary>
    /// Unlike Mode and Stimulus, key and title are writable here, so a level can be relabelled in
    /// place. Every list that shares this object sees the change.
    /// </summary>
    class Level : ILevel
    {
        private string _key;
        private string _title;
        
        public override string ToString()
        {
            return _title;
        }
        public string key                   { get { return _key; } set{ _key = value; } }
        public string title                 { get { return _title; } set { _title = value; } }

        internal Level(string key, string title)
        {
            _key = key;
            _title = title;
        }
    }




    /// <summary>
    /// Target option; Prescription.generate writes its key after -target. Its child lists have no
    /// setters, but they are the caller's own instances and can still be changed through them.
    /// </summary>
    class Target : ITarget
    {
        string _key;
        string _title;
        List<ITransducer> _transducers;
        List<ILanguageType> _languagetypes;
        List<IBinaural> _binaural;

        public override string ToString()
        {
            return _title;
        }
        public string key               { get { return _key; } }
        public string title             { get { return _title; } }
        public List<ITransducer> transducers  { get { return _transducers; } }
        public List<ILanguageType> languagetypes  { get { return _languagetypes; } }
        
        public List<IBinaural> binaural { get { return _binaural; }  }
      
        internal Target(string key, string title,  List<ITransducer> transducers, List<ILanguageType> languagetypes
                        , List<IBinaural> binaural )
        {
            _key = key;
            _title = title;
            _transducers = transducers;
            _languagetypes = languagetypes;
            _binaural = binaural;
        }
    }

    /// <summary>
    /// Transducer option; when one is chosen, Fitting writes its key as -transducer.
    /// </summary>
    class Transducer : ITransducer 
    {
        string _key;
        string _title;

        public override string ToString()
        {
            return _title;
        }
        public string key { get { return _key; } set {  _key = value; } }
        public string title { get { return _title; } set { _title = value; } }
        internal Transducer(string key, string title)
        {
            _key = key;
            _title = title;
        }
    }

    /// <summary>
    /// Language type option. Prescription.generate writes its key after -languagetype, so one must
    /// be supplied.
    /// </summary>
    class LanguageType : ILanguageType
    {
        string _key;
        string _title;

        public override string ToString()
        {
            return _title;
        }
        public string key { get { return _key; } set { _key = value; } }
        public string title { get { return _title; } set { _title = value; } }
        internal LanguageType(string key, string title)
        {
            _key = key;
            _title = title;
        }
    }

    /// <summary>
    /// Binaural option; when it is set, Fitting writes its key as -binaural.
    /// </summary>
    class Binaural : IBinaural
    {
        string _key;
        string _title;

        public override string ToString()
        {
            return _title;
        }
        public string key { get { return _key; } set { _key = value; } }
        public string title { get { return _title; } set { _title = value; } }
        internal Binaural(string key, string title)
        {
            _key = key;
            _title = title;
        }
    }


    /// <summary>
    /// Earpiece option used by RECD, which writes its key as the side-prefixed -recdearpiece flag.
    /// </summary>
    class RECDEarpiece : IRECDEarpiece
    {
        string _key;
        string _title;

        public override string ToString()
        {
            return _title;
        }
        public string key { get { return _key; } set { _key = value; } }
        public string title { get { return _title; } set { _title = value; } }
        internal RECDEarpiece(string key, string title)
        {
            _key = key;
            _title = title;
        }
    }
    /// <summary>
    /// RECD type option. The key "wrecd" makes RECD build an AudiogramWide curve; any other key
    /// gives an Audiogram.
    /// </summary>
    class RECDType : IRECDType
    {
        string _key;
        string _title;

        public override string ToString()
        {
            return _title;
        }
        public string key { get { return _key; } set { _key = value; } }
        public string title { get { return _title; } set { _title = value; } }
        internal RECDType(string key, string title)
        {
            _key = key;
            _title = title;
        }


    }
}
