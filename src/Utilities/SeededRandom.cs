/*
 * Deterministic pseudo-random numbers from an integer seed; each draw mixes the last four outputs
 * and a carry into one new 32-bit value, which the other methods scale or reduce.
 */
namespace Utilities
{
	public class SeededRandom
	{
		private long[] state = new long[5];

		public SeededRandom()
		{
			Seed(0);
		}

		public SeededRandom(int seed)
		{
			Seed(seed);
		}

		public uint NextUInt()
		{
			// Slots 0 to 3 hold the last four outputs and slot 4 the carry; the high 32 bits of
			// the sum become the next carry.
			long next = 2111111111L * state[3] + 1492 * state[2] + 1776 * state[1] + 5115 * state[0] + state[4];
			state[4] = (next >> 32) & 0xFFFFFFFFu;
			state[3] = state[2];
			state[2] = state[1];
			state[1] = state[0];
			state[0] = next & 0xFFFFFFFFu;
			return (uint)state[0];
		}

		public double NextDouble()
		{
			double value = NextUInt();
			return value / 4294967295.0;
		}

		public float NextFloat()
		{
			float value = (float)NextUInt();
			return value / 4.2949673E+09f;
		}

		public int NextInt(int range)
		{
			// A range of 0 throws on the modulo.
			uint value = NextUInt() % (uint)range;
			return (int)value;
		}

		public int NextIntInRange(int min, int max)
		{
			int value = NextInt(max - min);
			return value + min;
		}

		public void CopyFrom(SeededRandom other)
		{
			for (int i = 0; i < state.Length; i++)
			{
				state[i] = other.state[i];
			}
		}

		private void Seed(int seed)
		{
			uint value = (uint)seed;
			for (int i = 0; i < 5; i++)
			{
				value *= 29943829u;
				value--;
				state[i] = value;
			}
			for (int i = 0; i < 19; i++)
			{
				NextUInt();
			}
		}
	}
}
