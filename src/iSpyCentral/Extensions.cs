using System.Web;

namespace iSpyCentral
{
    public static class Extensions
    {
        public static string RemoteIP(this HttpContext context)
        {
            return context.Request.UserHostAddress;
        }

        /// <summary>
        /// Escapes text that goes inside a JSON string.
        /// </summary>
        public static string JSSafe(string text)
        {
            if (text == null)
                return "";
            return HttpUtility.JavaScriptStringEncode(text);
        }
    }
}
