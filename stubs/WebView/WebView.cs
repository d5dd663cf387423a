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

    public bool IsOpen { get; private set; }

    public void Open(string url)
    {
        this.IsOpen = true;
        OpenedUrls.Add(url);
    }

    public void Close()
    {
        this.IsOpen = false;
    }
}
