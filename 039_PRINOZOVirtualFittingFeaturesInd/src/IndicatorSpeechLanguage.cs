/*
 * Defines the fixed set of speech indicator voices. Each is a static instance, created once with
 * the type and named by the string it passes to the base class. Most entries come in female and
 * male pairs. A None value and three values whose names begin with Deprecated belong to the set as
 * well.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// A string enumeration of the languages and voices of the speech indicators; feature data names them in the speech language position map, whose parameter value is the speech set of the voice.
    /// </summary>
    public class IndicatorSpeechLanguage : StringEnumerationBase<IndicatorSpeechLanguage>
    {
        /// <summary>
        /// The name string, not the property name, is what identifies the value in feature data, so
        /// the string must stay equal to the name used there.
        /// </summary>
        public IndicatorSpeechLanguage(string name) : base(name)
        {
        }

        /// <summary>
        /// Creates an instance without passing a name to the base constructor.
        /// </summary>
        public IndicatorSpeechLanguage() { }

        public static IndicatorSpeechLanguage None { get; } = new IndicatorSpeechLanguage("None");

        public static IndicatorSpeechLanguage EnglishMale { get; } = new IndicatorSpeechLanguage("EnglishMale");

        public static IndicatorSpeechLanguage EnglishUKFemale { get; } = new IndicatorSpeechLanguage("EnglishUKFemale");

        public static IndicatorSpeechLanguage EnglishUKMale { get; } = new IndicatorSpeechLanguage("EnglishUKMale");

        public static IndicatorSpeechLanguage ArabicFemale { get; } = new IndicatorSpeechLanguage("ArabicFemale");

        public static IndicatorSpeechLanguage ArabicMale { get; } = new IndicatorSpeechLanguage("ArabicMale");

        public static IndicatorSpeechLanguage BahasaMalaysiaFemale { get; } = new IndicatorSpeechLanguage("BahasaMalaysiaFemale");

        public static IndicatorSpeechLanguage BahasaMalaysiaMale { get; } = new IndicatorSpeechLanguage("BahasaMalaysiaMale");

        public static IndicatorSpeechLanguage DutchFemale { get; } = new IndicatorSpeechLanguage("DutchFemale");

        public static IndicatorSpeechLanguage DutchMale { get; } = new IndicatorSpeechLanguage("DutchMale");

        public static IndicatorSpeechLanguage FrenchCanadianFemale { get; } = new IndicatorSpeechLanguage("FrenchCanadianFemale");

        public static IndicatorSpeechLanguage FrenchCanadianMale { get; } = new IndicatorSpeechLanguage("FrenchCanadianMale");

        public static IndicatorSpeechLanguage FrenchNeutralFemale { get; } = new IndicatorSpeechLanguage("FrenchNeutralFemale");

        public static IndicatorSpeechLanguage FrenchNeutralMale { get; } = new IndicatorSpeechLanguage("FrenchNeutralMale");

        public static IndicatorSpeechLanguage HindiFemale { get; } = new IndicatorSpeechLanguage("HindiFemale");

        public static IndicatorSpeechLanguage HindiMale { get; } = new IndicatorSpeechLanguage("HindiMale");

        public static IndicatorSpeechLanguage JapaneseFemale { get; } = new IndicatorSpeechLanguage("JapaneseFemale");

        public static IndicatorSpeechLanguage JapaneseMale { get; } = new IndicatorSpeechLanguage("JapaneseMale");

        public static IndicatorSpeechLanguage PolishFemale { get; } = new IndicatorSpeechLanguage("PolishFemale");

        public static IndicatorSpeechLanguage PolishMale { get; } = new IndicatorSpeechLanguage("PolishMale");

        public static IndicatorSpeechLanguage SpanishLatinAmericaFemale { get; } = new IndicatorSpeechLanguage("SpanishLatinAmericaFemale");

        public static IndicatorSpeechLanguage SpanishLatinAmericaMale { get; } = new IndicatorSpeechLanguage("SpanishLatinAmericaMale");

        public static IndicatorSpeechLanguage ThaiFemale { get; } = new IndicatorSpeechLanguage("ThaiFemale");

        public static IndicatorSpeechLanguage ThaiMale { get; } = new IndicatorSpeechLanguage("ThaiMale");

        public static IndicatorSpeechLanguage TurkishFemale { get; } = new IndicatorSpeechLanguage("TurkishFemale");

        public static IndicatorSpeechLanguage TurkishMale { get; } = new IndicatorSpeechLanguage("TurkishMale");

        /// <summary>
        /// The Deprecated values are built the same way as the others and remain members of the
        /// set.
        /// </summary>
        public static IndicatorSpeechLanguage DeprecatedArnoldPalmer { get; } = new IndicatorSpeechLanguage("DeprecatedArnoldPalmer");

        public static IndicatorSpeechLanguage DeprecatedSpanishFemale { get; } = new IndicatorSpeechLanguage("DeprecatedSpanishFemale");

        public static IndicatorSpeechLanguage DeprecatedSpanishMale { get; } = new IndicatorSpeechLanguage("DeprecatedSpanishMale");
    }
}
