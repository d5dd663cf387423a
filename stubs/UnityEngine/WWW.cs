// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
    public class WWW
    {
        /// <summary>The text escaped for a URL as Unity does it: a space becomes '+', other reserved characters %xx.</summary>
        public static string EscapeURL(string s)
        {
            return System.Web.HttpUtility.UrlEncode(s);
        }
    }
}
