using UnityEngine;
using Utilities;

/// <summary>
/// Sample script that restarts the game. 
/// This script will initialize the ControlNode object, then search all additional ControlNode objects and delete them, because they may be added when the application starts again.
/// The game will fail to restart because of script exceptions raising from 'null' references when there are multiple ControlNodes.
/// Those of course have not the most recent references anymore. 
/// </summary>
public class ScriptRestart : MagicBehaviour
{
    public void Update()
    {
        // Takes the current ControlNode instance as the one to keep before the duplicates are
        // removed.
        ControlNode.Instance.AwakeControlNode();

        Localizer.Reset();

        foreach (ControlNode other in GameObject.FindObjectsOfType(typeof (ControlNode)))
        {
            // Any ControlNode other than that instance is destroyed immediately, so the reloaded
            // scene finds only one.
            if (other != ControlNode.Instance)
            {
                GameObject.DestroyImmediate(other.gameObject);
            }
        }

        // restart scene
        DontDestroyOnLoad(this);
        Application.LoadLevel("Init__PRECACHED__");
        GameObject.Destroy(this.gameObject);
    }
}
