// Stand-in for the native web view plug-in (not a browser): it records the URL it opens and stays open
// until closed.
using System.Collections.Generic;

/// <summary>
/// A native web view over the game's screen.
/// </summary>
public class WebView
{
    /// <summary>
    /// Every URL opened in a web view, in order.
    /// </summary>
    public static readonly List<string> OpenedUrls = new List<string>();

    /// <summary>
    /// The page shown, or null.
    /// </summary>
    public string Url { get; private set; }

    public bool IsOpen { get; private set; }

    public void Open(string url)
    {
        this.Url = url;
        this.IsOpen = true;
        OpenedUrls.Add(url);
    }

    public void Close()
    {
        this.IsOpen = false;
    }
}
