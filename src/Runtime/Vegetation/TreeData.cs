using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Runtime.Vegetation
{
	/// <summary>
	/// The placed trees of a scene. Its text form has one tree a line, 14 numbers apart by blanks:
	/// position (x y z), rotation (Euler degrees x y z), scale (x y z), shade (r g b a) and
	/// priority (0..1; TreeMesh keeps a tree when priority >= 1 - density). '#' starts a comment.
	/// </summary>
	public class TreeData : ScriptableObject
	{
		public List<TreeData.TreeInstance> TreeInstances = new List<TreeData.TreeInstance>();

		/// <summary>
		/// Reads the trees of text; with replace set they take the place of those held so far,
		/// otherwise they are added.
		/// </summary>
		public void InitializeFromString(string text, bool replace)
		{
			if (replace)
			{
				this.TreeInstances.Clear();
			}
			foreach (string line in text.Split('\n'))
			{
				string data = line.Split('#')[0].Trim();
				if (data.Length == 0)
				{
					continue;
				}
				string[] parts = data.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
				float[] v = new float[14];
				for (int i = 0; i < v.Length; i++)
				{
					v[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
				}
				this.TreeInstances.Add(new TreeData.TreeInstance
				{
					Position = new Vector3(v[0], v[1], v[2]),
					Rotation = Quaternion.Euler(new Vector3(v[3], v[4], v[5])),
					Scale = new Vector3(v[6], v[7], v[8]),
					Shade = new Color(v[9], v[10], v[11], v[12]),
					Priority = v[13]
				});
			}
		}

		public class TreeInstance
		{
			public Vector3 Position;
			public Quaternion Rotation;
			public Vector3 Scale;
			public Color Shade;
			public float Priority;
		}
	}
}
