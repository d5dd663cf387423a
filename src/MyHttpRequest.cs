using System;
using System.Net.Http;
using Utilities;

/// <summary>
/// A blocking HTTP GET on the calling thread.
/// </summary>
public class MyHttpRequest
{
	private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

	/// <summary>
	/// The reply's body, or an empty string when the request fails.
	/// </summary>
	public string doRequest(string url)
	{
		try
		{
			return client.GetStringAsync(url).GetAwaiter().GetResult();
		}
		catch (Exception e)
		{
			AppGlobals.LogError("MyHttpRequest: " + e.Message);
			return string.Empty;
		}
	}
}
