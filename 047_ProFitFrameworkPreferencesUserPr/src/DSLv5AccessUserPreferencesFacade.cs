/*
 * Loads the DSLv5 nHL-to-eHL conversion table from an XML user preference into a DataSet and
 * exposes its twenty cells, one per ear and frequency, as string properties for editing. It also
 * exposes the DSLv5 transducer type and ABR nHL flag, which are read from the Active preference
 * source and written as pending preferences. The constructor loads the table and then takes a
 * snapshot of all cells, the transducer type and the flag, and IsDirty compares the current state
 * against that snapshot. Cell edits go straight into the DataSet. AcceptnHLeHLConversionChanges
 * commits them and queues the XML as a pending preference, while RejectnHLeHLConversionChanges
 * rolls them back. When ApplyConversionBinaurally is set, each cell write is copied to the other
 * ear at the same frequency.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Globalization;
using ProFit.Framework.Preferences.UserPreferences;
using PRINOZO.VirtualFitting.Services.TargetGeneration.DSLIOManaged;
using PRINOZO.Common.ComponentFramework.Data;
using DslioManagedWrapper = PRINOZO.VirtualFitting.Services.TargetGeneration.DSLIOManaged.DslioManagedWrapper;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    /// <summary>
    /// Every cell property reads and writes row 0 of the "Conversion" table, so that table and row
    /// must exist from construction onward.
    /// </summary>
    public class DSLv5AccessUserPreferencesFacade : CommonDelegateUserPreferencesFacade
    {
        #region member var&const

        /// <summary>
        /// Holds the live, editable conversion data. The properties write to it directly, and
        /// nothing is queued as a preference until AcceptnHLeHLConversionChanges runs.
        /// </summary>
        private DataSet _nHLeHLConversion;
        /// <summary>
        /// Snapshots of the left and right cells taken at construction, keyed by the KEY_
        /// frequencies. They are never refreshed, so IsDirty always compares against the values
        /// that were loaded.
        /// </summary>
        private Spectrum _originalLeftSpectrum;
        private Spectrum _originalRightSpectrum;
        /// <summary>
        /// Construction-time values of the transducer type and ABR flag, used only by IsDirty.
        /// </summary>
        private DslioManagedWrapper.TransducerType _originalTransducerType;
        private bool _originalABR_Use_nHL;

        /// <summary>
        /// Sentinel stored in a cell to mean it has no value. A blank input is written as this
        /// number, a cell holding it is displayed as an empty string, and the validity checks fail
        /// on it.
        /// </summary>
        private const int NO_DATA = -32767;
        /// <summary>
        /// Frequency keys of the snapshot SpectrumDefinition. SaveOriginalState lists the column
        /// values in this same order, and IsDirty indexes the snapshot spectra with these keys.
        /// </summary>
        private const int KEY_250 = 250;
        private const int KEY_500 = 500;
        private const int KEY_750 = 750;
        private const int KEY_1K = 1000;
        private const int KEY_1K5 = 1500;
        private const int KEY_2K = 2000;
        private const int KEY_3K = 3000;
        private const int KEY_4K = 4000;
        private const int KEY_6K = 6000;
        private const int KEY_8K = 8000;

        /// <summary>
        /// Column names of the left-ear cells in the "Conversion" table. Each public
        /// nHLeHLConversionLeft property maps to exactly one of them.
        /// </summary>
        private const string COLUMN_LEFT_250 = "Left250";
        private const string COLUMN_LEFT_500 = "Left500";
        private const string COLUMN_LEFT_750 = "Left750";
        private const string COLUMN_LEFT_1K = "Left1K";
        private const string COLUMN_LEFT_1K5 = "Left1K5";
        private const string COLUMN_LEFT_2K = "Left2K";
        private const string COLUMN_LEFT_3K = "Left3K";
        private const string COLUMN_LEFT_4K = "Left4K";
        private const string COLUMN_LEFT_6K = "Left6K";
        private const string COLUMN_LEFT_8K = "Left8K";

        /// <summary>
        /// Right-ear column names. SetnHLtoeHLValue pairs each one with the left column that has
        /// the same frequency suffix.
        /// </summary>
        private const string COLUMN_RIGHT_250 = "Right250";
        private const string COLUMN_RIGHT_500 = "Right500";
        private const string COLUMN_RIGHT_750 = "Right750";
        private const string COLUMN_RIGHT_1K = "Right1K";
        private const string COLUMN_RIGHT_1K5 = "Right1K5";
        private const string COLUMN_RIGHT_2K = "Right2K";
        private const string COLUMN_RIGHT_3K = "Right3K";
        private const string COLUMN_RIGHT_4K = "Right4K";
        private const string COLUMN_RIGHT_6K = "Right6K";
        private const string COLUMN_RIGHT_8K = "Right8K";

        #endregion

        #region Constructors

        /// <summary>
        /// Loading happens here, so each instance holds the Active preference values as they stood
        /// when it was created, both in its DataSet and in its snapshot.
        /// </summary>
        public DSLv5AccessUserPreferencesFacade() : base()
        {
            InitializeConversionDataSet();
        }

        #endregion

        #region Public

        /// <summary>
        /// Examples: "" or "  " returns true; "45", " 45 " and "+5" return true; "-31" and "61"
        /// return false; "abc" fails to parse and returns false. A number too large for Int32 makes
        /// Parse throw, which is caught, so it also returns false.
        /// </summary>
        public static bool IsValidConversionEntry(string text)
        {
            //required to be empty or an integer between -30 and 60
            if (text.Trim() == String.Empty)
                return true;

            // Stays false when Parse throws, so any parse failure counts as invalid.
            bool result = false;
            try
            {
                // Parsing uses the invariant culture with default integer styles, which allow
                // surrounding whitespace and a leading sign.
                int value = Int32.Parse(text, CultureInfo.InvariantCulture);
                result = (value >= -30 && value <= 60);
            }
            catch
            {
                //don't care why
            }

            return result;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Defaults to false. It is checked at each cell write, so turning it on later does not
        /// copy values that were already set.
        /// </summary>
        public bool ApplyConversionBinaurally { get; set; }

        /// <summary>
        /// Getter and setter use different paths: the getter reads the Active source, while the
        /// setter only queues a pending value. IsDirty compares this getter against the snapshot.
        /// </summary>
        public bool ABR_Use_nHL
        {
            get
            {
                return UserPrefManager.GetBoolPreference (UserPreferencesManager.PreferenceSource.Active, UserPreference.DSLv5UsenHL);
            }
            set
            {
                UserPrefManager.SetPendingBoolPreference (UserPreference.DSLv5UsenHL, value);
            }
        }

        /// <summary>
        /// Typed view over TransducerType; both directions are plain casts, so no range check is
        /// made on the int.
        /// </summary>
        public DslioManagedWrapper.TransducerType TransducerTypeEnum
        {
            get
            {
                return (DslioManagedWrapper.TransducerType)this.TransducerType;
            }
            set
            {
                this.TransducerType = (int)value;
            }
        }

        /// <summary>
        /// Stored as the DSLv5Audiometry int preference. The same preference key is read as a data
        /// set by TransducerTypeOptions.
        /// </summary>
        public int TransducerType
        {
            get
            {
                return UserPrefManager.GetIntPreference (UserPreferencesManager.PreferenceSource.Active, UserPreference.DSLv5Audiometry);
            }

            set
            {
                UserPrefManager.SetPendingIntPreference (UserPreference.DSLv5Audiometry, value);
            }
        }

        /// <summary>
        /// This returns the "Audiometry" table from the DSLv5Audiometry data set preference, or null
        /// if that table is absent.
        /// </summary>
        public DataTable TransducerTypeOptions
        {
            get
            {
                DataSet transducerOptions = UserPrefManager.GetDatasetPreference (UserPreference.DSLv5Audiometry);
                return transducerOptions.Tables["Audiometry"];
            }
        }

        /// <summary>
        /// Each cell property follows one pattern. Get shows NO_DATA as "" and any other integer in
        /// the current culture. Set stores the text as given, with blank text replaced by NO_DATA,
        /// and mirrors it to the other ear when ApplyConversionBinaurally is set.
        /// </summary>
        public string nHLeHLConversionLeft250
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_250);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_LEFT_250, value);
            }
        }
        public string nHLeHLConversionLeft500
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_500);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_LEFT_500, value);
            }
        }
        public string nHLeHLConversionLeft750
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_750);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_LEFT_750, value);
            }
        }
        public string nHLeHLConversionLeft1K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_1K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_LEFT_1K, value);
            }
        }
        public string nHLeHLConversionLeft1K5
        {
            get 
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_1K5);
            }
            set 
            {
                SetnHLtoeHLValue (COLUMN_LEFT_1K5, value);
            }
        }
        public string nHLeHLConversionLeft2K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_2K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_LEFT_2K, value);
            }
        }
        public string nHLeHLConversionLeft3K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_3K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_LEFT_3K, value);
            }
        }
        public string nHLeHLConversionLeft4K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_4K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_LEFT_4K, value);
            }
        }
        public string nHLeHLConversionLeft6K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_6K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_LEFT_6K, value);
            }
        }
        public string nHLeHLConversionLeft8K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_LEFT_8K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_LEFT_8K, value);
            }
        }

        /// <summary>
        /// Setting a right-ear cell while ApplyConversionBinaurally is true also overwrites the
        /// matching left-ear cell, for example Right250 and Left250.
        /// </summary>
        public string nHLeHLConversionRight250
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_250);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_250, value);
            }
        }
        public string nHLeHLConversionRight500
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_500);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_500, value);
            }
        }
        public string nHLeHLConversionRight750
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_750);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_750, value);
            }
        }
        public string nHLeHLConversionRight1K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_1K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_1K, value);
            }
        }
        public string nHLeHLConversionRight1K5
        {
            get 
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_1K5);
            }
            set 
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_1K5, value);
            }
        }
        public string nHLeHLConversionRight2K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_2K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_2K, value);
            }
        }
        public string nHLeHLConversionRight3K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_3K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_3K, value);
            }
        }
        public string nHLeHLConversionRight4K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_4K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_4K, value);
            }
        }
        public string nHLeHLConversionRight6K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_6K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_6K, value);
            }
        }
        public string nHLeHLConversionRight8K
        {
            get
            {
                return GetnHLtoeHLDisplayString (COLUMN_RIGHT_8K);
            }
            set
            {
                SetnHLtoeHLValue (COLUMN_RIGHT_8K, value);
            }
        }

        /// <summary>
        /// Reads of the table go through this property. The only assignment is in
        /// AcceptnHLeHLConversionChanges, so that is the only point where the XML is queued.
        /// </summary>
        private DataSet nHLeHLConversion
        {
            get
            {
                return _nHLeHLConversion;
            }

            // Assigning the data set also queues its XML as a pending DSLv5nHLeHLConversion
            // preference. Changing _nHLeHLConversion directly skips that step.
            set
            {
                _nHLeHLConversion = value;
                UserPrefManager.SetPendingXmlPreference (UserPreference.DSLv5nHLeHLConversion,
                    _nHLeHLConversion.GetXml ());
            }
        }

        #endregion Properties

        #region Helper Functions

        /// <summary>
        /// This loads the DSLv5nHLeHLConversion XML preference into a data set. A "Conversion"
        /// table with at least one row holding every Left/Right column is expected. The snapshot is
        /// taken only after the load, so it reflects the stored values.
        /// </summary>
        private void InitializeConversionDataSet()
        {
            // Parser context with no name table, namespace manager or xml:lang, and default
            // whitespace handling, used for reading the preference string.
            XmlParserContext context = new XmlParserContext(null, null, string.Empty,
               XmlSpace.None);
            // The XML comes from the Active source, so pending, unapplied conversion edits are not
            // part of what is loaded.
            string modalityConversion = UserPrefManager.GetXmlPreference(
             UserPreferencesManager.PreferenceSource.Active,
             UserPreference.DSLv5nHLeHLConversion);

            XmlReaderSettings settings = new XmlReaderSettings ();
            XmlReader textReader = XmlReader.Create(new StringReader(modalityConversion), settings, context);
            // With no schema supplied, ReadXml infers tables and columns from the XML, so cells
            // hold text. GetnHLtoeHLIntValue therefore converts with ToString and then Parse.
            _nHLeHLConversion = new DataSet ();
            _nHLeHLConversion.ReadXml (textReader);
            SaveOriginalState ();
        }

        private void SaveOriginalState()
        {
            // The ten keys here must stay in the same order as the ten values in each array below;
            // the Spectrum pairs them by position.
            SpectrumDefinition leftRightSpectrumDef = new SpectrumDefinition (
                new int[] { KEY_250, KEY_500, KEY_750, KEY_1K, KEY_1K5, KEY_2K, KEY_3K, 
                    KEY_4K, KEY_6K, KEY_8K});

            // Integer cell values widen to double, so NO_DATA becomes -32767.0 and
            // GetOriginalDisplayString can still recognise it.
            double[] rightValues = new double[]
            {
                GetnHLtoeHLIntValue (COLUMN_RIGHT_250),
                GetnHLtoeHLIntValue (COLUMN_RIGHT_500),
                GetnHLtoeHLIntValue (COLUMN_RIGHT_750),
                GetnHLtoeHLIntValue (COLUMN_RIGHT_1K),
                GetnHLtoeHLIntValue (COLUMN_RIGHT_1K5),
                GetnHLtoeHLIntValue (COLUMN_RIGHT_2K),
                GetnHLtoeHLIntValue (COLUMN_RIGHT_3K),
                GetnHLtoeHLIntValue (COLUMN_RIGHT_4K),
                GetnHLtoeHLIntValue (COLUMN_RIGHT_6K),
                GetnHLtoeHLIntValue (COLUMN_RIGHT_8K)
            };

            _originalRightSpectrum = new Spectrum (rightValues, leftRightSpectrumDef);

            double[] leftValues = new double[]
            {
                GetnHLtoeHLIntValue (COLUMN_LEFT_250),
                GetnHLtoeHLIntValue (COLUMN_LEFT_500),
                GetnHLtoeHLIntValue (COLUMN_LEFT_750),
                GetnHLtoeHLIntValue (COLUMN_LEFT_1K),
                GetnHLtoeHLIntValue (COLUMN_LEFT_1K5),
                GetnHLtoeHLIntValue (COLUMN_LEFT_2K),
                GetnHLtoeHLIntValue (COLUMN_LEFT_3K),
                GetnHLtoeHLIntValue (COLUMN_LEFT_4K),
                GetnHLtoeHLIntValue (COLUMN_LEFT_6K),
                GetnHLtoeHLIntValue (COLUMN_LEFT_8K)
            };

            _originalLeftSpectrum = new Spectrum (leftValues, leftRightSpectrumDef);

            // Read through the Active source, matching what IsDirty later compares against.
            _originalTransducerType = TransducerTypeEnum;
            _originalABR_Use_nHL = this.ABR_Use_nHL;
        }

        /// <summary>
        /// Example: a cell holding "12" displays as "12", and a cell holding "-32767" displays as
        /// "".
        /// </summary>
        private string GetnHLtoeHLDisplayString(string property)
        {
            int value = GetnHLtoeHLIntValue (property);

            if (value == NO_DATA)
                return string.Empty;

            return value.ToString (CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Reads row 0 of "Conversion" and parses it in the invariant culture. A missing table, row
        /// or column, or non-integer cell text, makes this throw, and every getter, the snapshot
        /// and both validity checks depend on it.
        /// </summary>
        private int GetnHLtoeHLIntValue (string property)
        {
            string value = nHLeHLConversion.Tables["Conversion"].Rows[0][property].ToString ();
            return Int32.Parse (value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Example: 15.0 gives "15", and -5.0 gives "-5". Whole-number doubles format without a
        /// decimal part, so they can be compared as strings with the cell display strings.
        /// </summary>
        private static string GetOriginalDisplayString(double value)
        {
            if (value == NO_DATA)
                return string.Empty;

            return value.ToString (CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Example: "  " is stored as "-32767", and reading it back gives "". Calling ToString with
        /// a culture on a string returns the same text, so non-blank input is stored exactly as
        /// typed.
        /// </summary>
        private void SetnHLtoeHLValue(string property, string value)
        {
            if (value.Trim() == String.Empty)
                value = NO_DATA.ToString(CultureInfo.CurrentCulture);

            nHLeHLConversion.Tables["Conversion"].Rows[0][property] = value.ToString (CultureInfo.CurrentCulture);

            // Mirroring happens after the primary write, so both ears end up holding the same
            // text.
            if( ApplyConversionBinaurally )
            {
                string the_other_Value = String.Empty;
                // Maps each column to the column for the other ear at the same frequency.
                switch(property)
                {
                    case COLUMN_LEFT_250:
                        the_other_Value = COLUMN_RIGHT_250;
                        break;
                    case COLUMN_RIGHT_250:
                        the_other_Value = COLUMN_LEFT_250;
                        break;
                    case COLUMN_LEFT_500:
                        the_other_Value = COLUMN_RIGHT_500;
                        break;
                    case COLUMN_RIGHT_500:
                        the_other_Value = COLUMN_LEFT_500;
                        break;
                    case COLUMN_LEFT_750:
                        the_other_Value = COLUMN_RIGHT_750;
                        break;
                    case COLUMN_RIGHT_750:
                        the_other_Value = COLUMN_LEFT_750;
                        break;
                    case COLUMN_LEFT_1K:
                        the_other_Value = COLUMN_RIGHT_1K;
                        break;
                    case COLUMN_RIGHT_1K:
                        the_other_Value = COLUMN_LEFT_1K;
                        break;
                    case COLUMN_LEFT_1K5:
                        the_other_Value = COLUMN_RIGHT_1K5;
                        break;
                    case COLUMN_RIGHT_1K5:
                        the_other_Value = COLUMN_LEFT_1K5;
                        break;
                    case COLUMN_LEFT_2K:
                        the_other_Value = COLUMN_RIGHT_2K;
                        break;
                    case COLUMN_RIGHT_2K:
                        the_other_Value = COLUMN_LEFT_2K;
                        break;
                    case COLUMN_LEFT_3K:
                        the_other_Value = COLUMN_RIGHT_3K;
                        break;
                    case COLUMN_RIGHT_3K:
                        the_other_Value = COLUMN_LEFT_3K;
                        break;
                    case COLUMN_LEFT_4K:
                        the_other_Value = COLUMN_RIGHT_4K;
                        break;
                    case COLUMN_RIGHT_4K:
                        the_other_Value = COLUMN_LEFT_4K;
                        break;
                    case COLUMN_LEFT_6K:
                        the_other_Value = COLUMN_RIGHT_6K;
                        break;
                    case COLUMN_RIGHT_6K:
                        the_other_Value = COLUMN_LEFT_6K;
                        break;
                    case COLUMN_LEFT_8K:
                        the_other_Value = COLUMN_RIGHT_8K;
                        break;
                    case COLUMN_RIGHT_8K:
                        the_other_Value = COLUMN_LEFT_8K;
                        break;
                    default:
                        break;
                }
                // Writes the identical string, including the NO_DATA text when the input was
                // blank.
                nHLeHLConversion.Tables["Conversion"].Rows[0][the_other_Value] = value.ToString (CultureInfo.CurrentCulture);
            }
        }
        #endregion

        #region IEditableUserPreferences

        /// <summary>
        /// DataSet.RejectChanges restores row values to their state at the last AcceptChanges. No
        /// preference is queued, and the snapshot is untouched.
        /// </summary>
        public void RejectnHLeHLConversionChanges()
        {
            _nHLeHLConversion.RejectChanges ();
        }

        /// <summary>
        /// AcceptChanges commits the edited rows first. The self-assignment then runs the property
        /// setter, which queues the DataSet XML as the pending DSLv5nHLeHLConversion preference.
        /// The snapshot is not updated, so IsDirty can still report true afterwards.
        /// </summary>
        public void AcceptnHLeHLConversionChanges()
        {
            _nHLeHLConversion.AcceptChanges ();
            this.nHLeHLConversion = _nHLeHLConversion;
        }

        /// <summary>
        /// This reports true as soon as any of the 20 conversion cells, the transducer type or the
        /// ABR nHL flag differs from the snapshot taken when the facade was created. The cells are
        /// compared as strings: the snapshot value formatted in the invariant culture (NO_DATA as
        /// empty) against the current display string.
        /// </summary>
        public Boolean IsDirty()
        {
            string value;

            // Right-ear cells are checked first, then left, then the transducer type and flag, and
            // the first mismatch returns. Example: a snapshot of 10 gives "10"; if the cell was
            // cleared, its display is "", so the method returns true. A cell set to "10" again
            // compares equal.
            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_250]);
            if (value != this.nHLeHLConversionRight250) return true;

            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_500]);
            if (value != this.nHLeHLConversionRight500) return true;

            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_750]);
            if (value != this.nHLeHLConversionRight750) return true;

            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_1K]);
            if (value != this.nHLeHLConversionRight1K) return true;

            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_1K5]);
            if (value != this.nHLeHLConversionRight1K5) return true;

            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_2K]);
            if (value != this.nHLeHLConversionRight2K) return true;

            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_3K]);
            if (value != this.nHLeHLConversionRight3K) return true;

            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_4K]);
            if (value != this.nHLeHLConversionRight4K) return true;

            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_6K]);
            if (value != this.nHLeHLConversionRight6K) return true;

            value = GetOriginalDisplayString (_originalRightSpectrum[KEY_8K]);
            if (value != this.nHLeHLConversionRight8K) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_250]);
            if (value != this.nHLeHLConversionLeft250) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_500]);
            if (value != this.nHLeHLConversionLeft500) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_750]);
            if (value != this.nHLeHLConversionLeft750) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_1K]);
            if (value != this.nHLeHLConversionLeft1K) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_1K5]);
            if (value != this.nHLeHLConversionLeft1K5) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_2K]);
            if (value != this.nHLeHLConversionLeft2K) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_3K]);
            if (value != this.nHLeHLConversionLeft3K) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_4K]);
            if (value != this.nHLeHLConversionLeft4K) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_6K]);
            if (value != this.nHLeHLConversionLeft6K) return true;

            value = GetOriginalDisplayString (_originalLeftSpectrum[KEY_8K]);
            if (value != this.nHLeHLConversionLeft8K) return true;

            // Both sides are read from the Active source, so a value queued only as pending is not
            // seen here.
            if (_originalTransducerType != this.TransducerTypeEnum) return true;
            if (_originalABR_Use_nHL != this.ABR_Use_nHL) return true;

            return false;
        }

        /// <summary>
        /// True only when all ten left cells hold a value other than NO_DATA. The &amp;&amp; chain
        /// stops at the first blank cell, so "" at 750 Hz returns false without reading the higher
        /// frequencies.
        /// </summary>
        public bool GetIsLeftConversionValid()
        {
            return GetnHLtoeHLIntValue (COLUMN_LEFT_250) != NO_DATA &&
                GetnHLtoeHLIntValue (COLUMN_LEFT_500) != NO_DATA &&
                GetnHLtoeHLIntValue (COLUMN_LEFT_750) != NO_DATA &&
                GetnHLtoeHLIntValue (COLUMN_LEFT_1K) != NO_DATA &&
                GetnHLtoeHLIntValue (COLUMN_LEFT_1K5) != NO_DATA &&
                GetnHLtoeHLIntValue (COLUMN_LEFT_2K) != NO_DATA &&
                GetnHLtoeHLIntValue (COLUMN_LEFT_3K) != NO_DATA &&
                GetnHLtoeHLIntValue (COLUMN_LEFT_4K) != NO_DATA &&
                GetnHLtoeHLIntValue (COLUMN_LEFT_6K) != NO_DATA &&
                GetnHLtoeHLIntValue (COLUMN_LEFT_8K) != NO_DATA;
        }
        /// <summary>
        /// Same rule as GetIsLeftConversionValid, applied to the ten right-ear cells.
        /// </summary>
        public bool GetIsRightConversionValid()
        {
            return GetnHLtoeHLIntValue(COLUMN_RIGHT_250) != NO_DATA &&
                GetnHLtoeHLIntValue(COLUMN_RIGHT_500) != NO_DATA &&
                GetnHLtoeHLIntValue(COLUMN_RIGHT_750) != NO_DATA &&
                GetnHLtoeHLIntValue(COLUMN_RIGHT_1K) != NO_DATA &&
                GetnHLtoeHLIntValue(COLUMN_RIGHT_1K5) != NO_DATA &&
                GetnHLtoeHLIntValue(COLUMN_RIGHT_2K) != NO_DATA &&
                GetnHLtoeHLIntValue(COLUMN_RIGHT_3K) != NO_DATA &&
                GetnHLtoeHLIntValue(COLUMN_RIGHT_4K) != NO_DATA &&
                GetnHLtoeHLIntValue(COLUMN_RIGHT_6K) != NO_DATA &&
                GetnHLtoeHLIntValue(COLUMN_RIGHT_8K) != NO_DATA;
        }

        #endregion
    }
}
