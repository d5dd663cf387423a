/*
 * Records the objects Unity currently has loaded and later reports how the live set differs from
 * that record, writing each result line through AppGlobals.LogError. TakeSnapshot must run first:
 * it stores the filter plus the instance IDs and sorted names of every object that passes the
 * filter. The two log methods return without output until a snapshot exists. LogNewObjects
 * compares objects by instance ID, while LogLeakedObjects compares them by the readable names
 * built in GetObjectName. Every step forces a garbage collection before querying, so the counts
 * are not inflated by garbage that has not yet been collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectTracker : State
{
    /// <summary>
    /// Exclusion predicate: returning true removes the object from the tracked set.
    /// </summary>
    public delegate bool ObjectFilter(UnityEngine.Object obj);

	private List<int> m_ids;
	private List<string> m_names;
	private ObjectTracker.ObjectFilter m_currentFilter;

	/// <summary>
	/// Gathers every object FindObjectsOfType returns for the base Object type, then drops those
	/// the current filter rejects; the filter is the one stored by the last TakeSnapshot call, or
	/// none.
	/// </summary>
	public List<UnityEngine.Object> FindTrackedObjects()
	{
		List<UnityEngine.Object> list = new List<UnityEngine.Object>(UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Object)));
		if (this.m_currentFilter != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (this.m_currentFilter(list[i]))
				{
					// The post-decrement makes the next pass revisit the same index, which now
					// holds the element that followed the removed one.
					list.RemoveAt(i--);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Logs objects whose instance ID was not in the snapshot, one sorted line each in the form
	/// "name (Type) ID: n".
	/// </summary>
	public void LogNewObjects()
	{
		GC.Collect();
		if (this.m_ids == null)
		{
			return;
		}
		List<UnityEngine.Object> list = this.FindTrackedObjects();
		for (int i = 0; i < list.Count; i++)
		{
			if (this.m_ids.Any((int instanceId) => instanceId == list[i].GetInstanceID()))
			{
				list.RemoveAt(i--);
			}
		}
		List<string> lines = new List<string>(list.Count);
		lines.AddRange(from t in list
		select t.name + " (" + t.GetType() + ") ID: " + t.GetInstanceID());
		lines.Sort((string a, string b) => a.CompareTo(b));
		foreach (string text in lines)
		{
			global::Utilities.AppGlobals.LogError(text, null);
		}
	}

	/// <summary>
	/// Treats names as a multiset: each snapshot name cancels one live object with the same name,
	/// and the live names left over are logged. For example, snapshot [A, A, B] against live [A, A,
	/// A, C] logs A and C.
	/// </summary>
	public void LogLeakedObjects()
	{
		GC.Collect();
		if (this.m_names == null)
		{
			return;
		}
		List<UnityEngine.Object> liveObjects = this.FindTrackedObjects();
		List<string> liveNames = new List<string>(liveObjects.Count);
		List<string> snapshotNames = new List<string>(this.m_names);
		liveNames.AddRange(from t in liveObjects
		select this.GetObjectName(t));
		liveNames.Sort((string a, string b) => a.CompareTo(b));
		for (int i = 0; i < liveNames.Count; i++)
		{
			for (int j = 0; j < snapshotNames.Count; j++)
			{
				int match = snapshotNames.FindIndex((string e) => e.Equals(liveNames[i]));
				if (match >= 0)
				{
					liveNames.RemoveAt(i--);
					snapshotNames.RemoveAt(match);
					break;
				}
			}
		}
		foreach (string text in liveNames)
		{
			global::Utilities.AppGlobals.LogError(text, null);
		}
	}

	/// <summary>
	/// Replaces any earlier snapshot, and the filter given here stays in force for later log calls.
	/// </summary>
	public void TakeSnapshot(ObjectTracker.ObjectFilter filter = null)
	{
		this.m_currentFilter = filter;
		GC.Collect();
		List<UnityEngine.Object> currentTrackedObjects = this.FindTrackedObjects();
		this.m_ids = new List<int>(currentTrackedObjects.Count);
		this.m_names = new List<string>(currentTrackedObjects.Count);
		foreach (UnityEngine.Object @object in currentTrackedObjects)
		{
			this.m_ids.Add(@object.GetInstanceID());
			this.m_names.Add(this.GetObjectName(@object));
		}
		this.m_names.Sort((string a, string b) => a.CompareTo(b));
	}

	/// <summary>
	/// GameObjects get their parent chain prefixed, as "Root|Parent|Name"; components get
	/// "name(Type) on 'owner'"; anything else gets "name (Type)".
	/// </summary>
	private string GetObjectName(UnityEngine.Object obj)
	{
		string objectName = obj.name;
		GameObject gameObject = obj as GameObject;
		if (gameObject)
		{
			for (UnityEngine.Transform transform = gameObject.transform.parent; transform; transform = transform.gameObject.transform.parent)
			{
				objectName = transform.gameObject.name + "|" + objectName;
			}
		}
		else
		{
			Component component = obj as Component;
			if (component && component.gameObject)
			{
				objectName = objectName + "(" + obj.GetType() + ") on '" + component.gameObject.name + "'";
			}
			else
			{
				objectName = objectName + " (" + obj.GetType() + ")";
			}
		}
		return objectName;
	}
}
