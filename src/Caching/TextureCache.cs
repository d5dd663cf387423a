/*
 * Stores textures in CacheEntry objects under string keys and destroys the textures of entries
 * that report expiry. GetOrCreate returns any existing entry for a key and ignores the texture
 * passed in that case. Update asks each entry whether it is still alive, then destroys and removes
 * the rest. DestroyAll destroys every texture, whether or not it has users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Caching
{
	public sealed class TextureCache
	{
		public void Pin(UnityEngine.Object owner)
		{
			if (this.pinned.IndexOf(owner) < 0)
			{
				this.pinned.Add(owner);
			}
		}

		public void Unpin(UnityEngine.Object owner)
		{
			this.pinned.Remove(owner);
		}

		public CacheEntry GetOrCreate(string key, Texture2D texture)
		{
			if (this.entries.ContainsKey(key))
			{
				return this.entries[key];
			}
			CacheEntry entry = new CacheEntry
			{
				Texture = texture
			};
			this.entries[key] = entry;
			return entry;
		}

		public void Update(float now, float dropAfter = DefaultDropAfter)
		{
			// Runs at most once for each now later than the last one, and never
			// runs on an empty cache.
			if (this.lastUpdate >= now || this.entries.Count == 0)
			{
				return;
			}
			this.lastUpdate = now;
			IEnumerable<KeyValuePair<string, CacheEntry>> expired = from x in this.entries
			where !x.Value.Update(dropAfter, x.Key)
			select x;
			// The expired keys are copied into a list first, because removing from the dictionary
			// while the query still enumerates it would throw.
			List<string> expiredKeys = expired.Select((KeyValuePair<string, CacheEntry> x) => x.Key).ToList<string>();
			foreach (string key in expiredKeys)
			{
				CacheEntry entry = this.entries[key];
				UnityEngine.Object.Destroy(entry.Texture);
				this.entries.Remove(key);
			}
		}

		public void DestroyAll()
		{
			foreach (KeyValuePair<string, CacheEntry> entry in this.entries)
			{
				UnityEngine.Object.Destroy(entry.Value.Texture);
			}
			// Clearing happens after the loop, since changing the dictionary during its
			// enumeration would invalidate the enumerator.
			this.entries.Clear();
		}

		public CacheEntry Find(string key)
		{
			if (this.entries.ContainsKey(key))
			{
				return this.entries[key];
			}
			return null;
		}

		public const float DefaultDropAfter = 1f;

		private float lastUpdate;

		private Dictionary<string, CacheEntry> entries = new Dictionary<string, CacheEntry>();

		private List<UnityEngine.Object> pinned = new List<UnityEngine.Object>();
	}
}
