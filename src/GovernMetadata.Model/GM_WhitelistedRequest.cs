/*
 * Entity row describing an allowed request as an HTTP method and a URL pattern. IsMatch tests a
 * concrete request against it.
 */
using System.Text.RegularExpressions;

namespace GovernMetadata.Model
{
    public class GM_WhitelistedRequest
    {
        public int Id { get; set; }

        public string Url { get; set; }

        public string Method { get; set; }

        public bool IsMatch(string method, string url)
        {
            // The method must match exactly, including case. The URL comparison below ignores case
            // and must cover the whole url.
            if (Method != method) return false;

            string urlRegexPattern = $@"{{\w+}}";

            string urlRegexSub = new Regex(urlRegexPattern).Replace(Regex.Escape(Url), urlRegexPattern);

            return Regex.IsMatch(url, $"^{urlRegexSub}$", RegexOptions.IgnoreCase);
        }
    }
}
