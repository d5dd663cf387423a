using System;
using System.Text;

namespace h
{
	/// <summary>
	/// Scrambles stored dictionary text with a key (the player's nickname): the UTF-8 bytes are
	/// XOR-ed with the key's bytes. As text (Base64) the result holds none of the separators that
	/// the dictionaries split on (',', ':', ';'). An empty key leaves the bytes as they are.
	/// </summary>
	public class EntryCodec
	{
		private readonly byte[] key;

		private readonly bool asBase64;

		/// <param name="key">the scrambling key</param>
		/// <param name="asBase64">true: the scrambled form is Base64 text; false: one char per byte</param>
		public EntryCodec(string key, bool asBase64)
		{
			this.key = Encoding.UTF8.GetBytes(key ?? string.Empty);
			this.asBase64 = asBase64;
		}

		/// <summary>
		/// Decodes text made by Encode() with the same key.
		/// </summary>
		public string Decode(string encoded)
		{
			byte[] data = this.asBase64 ? Convert.FromBase64String(encoded) : Encoding.Latin1.GetBytes(encoded);
			return Encoding.UTF8.GetString(this.Xor(data));
		}

		/// <summary>
		/// Encodes plain text.
		/// </summary>
		public string Encode(string plain)
		{
			byte[] data = this.Xor(Encoding.UTF8.GetBytes(plain));
			return this.asBase64 ? Convert.ToBase64String(data) : Encoding.Latin1.GetString(data);
		}

		private byte[] Xor(byte[] data)
		{
			if (this.key.Length > 0)
			{
				for (int i = 0; i < data.Length; i++)
				{
					data[i] ^= this.key[i % this.key.Length];
				}
			}
			return data;
		}
	}
}
