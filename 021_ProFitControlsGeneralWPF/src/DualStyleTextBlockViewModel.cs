using System.Collections.Generic;
using System.Linq;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// A text shown in two styles: the given phrases bold, the rest plain. Parts splits the text
    /// into runs in order, each marked bold or not (the first phrase found at a place wins).
    /// </summary>
    public class DualStyleTextBlockViewModel
    {
        public DualStyleTextBlockViewModel(string text, IList<string> textToBold)
        {
            Text = text ?? string.Empty;
            TextToBold = textToBold ?? new List<string>();
        }

        public string Text { get; }

        public IList<string> TextToBold { get; }

        public IReadOnlyList<(string Text, bool IsBold)> Parts
        {
            get
            {
                var parts = new List<(string, bool)>();
                var phrases = TextToBold.Where(p => !string.IsNullOrEmpty(p)).ToList();
                var start = 0;
                var plainStart = 0;
                while (start < Text.Length)
                {
                    var phrase = phrases.FirstOrDefault(p => string.CompareOrdinal(Text, start, p, 0, p.Length) == 0);
                    if (phrase == null)
                    {
                        start++;
                        continue;
                    }

                    if (start > plainStart)
                    {
                        parts.Add((Text.Substring(plainStart, start - plainStart), false));
                    }

                    parts.Add((phrase, true));
                    start += phrase.Length;
                    plainStart = start;
                }

                if (plainStart < Text.Length)
                {
                    parts.Add((Text.Substring(plainStart), false));
                }

                return parts;
            }
        }
    }
}
