/*
 * Holds one line of text made of styled main sections and a separate list of styled sub-sections,
 * each appended in order through the AddSection and AddSubSection overloads.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    public class MixedStyledTextLine
    {
        public List<StyledText> SectionsOfText { get; } = new List<StyledText>();
        public List<StyledText> SubSectionsOfText { get; } = new List<StyledText>();

        public MixedStyledTextLine()
        {
        }

        /// <summary>
        /// Starts the line with one section; a style that is left out defaults to Normal.
        /// </summary>
        public MixedStyledTextLine(string text, FontStyle style = FontStyle.Normal)
        {
            AddSection(new StyledText(text, style));
        }

        public void AddSection(string text, FontStyle style = FontStyle.Normal)
        {
            SectionsOfText.Add(new StyledText(text, style));
        }

        public void AddSection(StyledText text)
        {
            SectionsOfText.Add(text);
        }

        public void AddSubSection(string text, FontStyle style = FontStyle.Normal)
        {
            SubSectionsOfText.Add(new StyledText(text, style));
        }

    }
}
