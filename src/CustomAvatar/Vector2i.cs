/*
 * Serializable pair of integer x and y values.
 */
using System;

namespace CustomAvatar
{
	[ObfuscatorSkipTypeName]
	[ObfuscatorSkipFields]
	[Serializable]
	public sealed class Vector2i
	{
		public int x;

		public int y;
	}
}
