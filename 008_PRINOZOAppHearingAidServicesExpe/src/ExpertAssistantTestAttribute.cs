/*
 * Marks sample factory types. Unmarked types are always included, marked ones only when
 * includeSample is true, and failure samples also need includeErrorSamples. Attributes are read
 * with inheritance.
 */
using System;
using System.Linq;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    public class ExpertAssistantTestAttribute : Attribute
    {
        public ExpertAssistantTestAttribute(bool isFailure = false)
        {
            this.IsFailure = isFailure;
        }

        public bool IsFailure { get; }

        public static bool Include(Type t, bool includeSample, bool includeErrorSamples)
        {
            var attibute = (ExpertAssistantTestAttribute)t.GetCustomAttributes(typeof(ExpertAssistantTestAttribute), true).FirstOrDefault();

            return attibute == null || (includeSample && (includeErrorSamples || !attibute.IsFailure));
        }
    }
}
