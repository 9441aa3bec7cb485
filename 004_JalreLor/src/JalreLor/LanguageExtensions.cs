/*
 * Returns a culture's name as its IETF locale code through a CultureInfo extension method.
 */
using System.Globalization;

namespace JalreLor
{
    public static class LanguageExtensions
    {
        public static string GetIetfLocaleCode(this CultureInfo cultureInfo) => cultureInfo.Name;
    }
}
