namespace PelviZa
{
    public static class StringExtensions
    {
        /// <summary>
        /// Lowers the case and drops the underscores, so that "Eye_Diagram" matches "eyediagram"
        /// </summary>
        public static string IgnoreCase_Underscores(this string text)
        {
            // ToLowerInvariant keeps the match the same under any current culture.
            return text.ToLowerInvariant().Replace("_", "");
        }
    }
}
