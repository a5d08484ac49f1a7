using System.Text.RegularExpressions;
using UnityEngine;

namespace Template.Scripts.Utilities
{
    public static class StringExtensions
    {
        // "Raider [Pirate] (Mk II)" -> "Raider"
        public static string RemoveBracketedText(this string text)
        {
            // The whitespace before each bracketed group goes with it, so "A (x) B" becomes "A B".
            // Unmatched brackets stay.
            return Regex.Replace(text, @"\s*(\[[^\]]*\]|\([^)]*\))", string.Empty).Trim();
        }

        // A solid gradient of a hex colour such as "#RRGGBB"; white when it does not parse.
        public static Gradient GetGradientForHexColor(this string hexColor)
        {
            var gradient = new Gradient();
            // The alpha keys take the parsed alpha, so a colour such as "#RRGGBBAA" keeps its
            // transparency.
            if (ColorUtility.TryParseHtmlString(hexColor, out var color))
            {
                gradient.SetKeys(
                    new[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) },
                    new[] { new GradientAlphaKey(color.a, 0f), new GradientAlphaKey(color.a, 1f) });
            }
            return gradient;
        }
    }
}
