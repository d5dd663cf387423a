/// <summary>
/// Which server list an &lt;Server Type=".."&gt; entry is: the live or the test servers, as XmlBundle has
/// UrlLive and UrlTest.
/// </summary>
public enum ServerType
{
	LIVE,
	TEST
}
