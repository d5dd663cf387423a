/*
 * Tracks which Unity objects currently use a cached texture; when the last user leaves, the
 * release time is stamped so the entry can expire later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Caching
{
	public sealed class CacheEntry
	{
		public void AddUser(UnityEngine.Object user)
		{
			if (this.users.IndexOf(user) < 0)
			{
				this.users.Add(user);
				this.releasedAt = float.PositiveInfinity;
			}
		}

		public void RemoveUser(UnityEngine.Object user)
		{
			if (this.users.Count == 0)
			{
				return;
			}
			this.users.Remove(user);
			if (this.users.Count == 0)
			{
				this.releasedAt = Utilities.AppGlobals.RealtimeSinceStartup();
			}
		}

		public bool Update(float dropAfter, string id)
		{
			// Example: released at 10.0 with dropAfter 1, the entry stays alive until realtime
			// passes 11.0; an entry never released keeps infinity and never expires.
			return this.users.Count != 0 || this.releasedAt + dropAfter >= Utilities.AppGlobals.RealtimeSinceStartup();
		}

		private List<UnityEngine.Object> users = new List<UnityEngine.Object>();

		private float releasedAt = float.PositiveInfinity;

		public Texture2D Texture;
	}
}
