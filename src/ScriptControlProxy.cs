/*
 * MonoBehaviour that only holds a ControlNode reference on its game object.
 */
using UnityEngine;


public class ScriptControlProxy : MonoBehaviour
{ 
	public ControlNode ControlNode;
}
