using UnityEngine;

/// <summary>
/// Shows a web page in the native web view over the game; the state is attached while the page is
/// open. The native view takes the back key while it is open and closes.
/// </summary>
public class WebViewPluginManager : State
{
    private WebView view;

    /// <summary>
    /// Opens url in the web view.
    /// </summary>
    public void OpenUrl(string url)
    {
        Debug.Log("WebViewPluginManager: open " + url);
        if (this.view == null)
        {
            this.view = new WebView();
        }
        this.view.Open(url);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            this.Close();
        }
    }

    public override void OnExit()
    {
        if (this.view != null)
        {
            this.view.Close();
        }
        base.OnExit();
    }
}
