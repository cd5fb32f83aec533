// Stand-in for the Unity engine's Random: a seedable xorshift128 generator, so runs repeat.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int s_nSeed;
		static uint s_x, s_y, s_z, s_w;

		// Seeded at start as UnityPlayer.Reset seeds it: an all-zero xorshift state only ever gives 0.
		static Random() { seed = 0; }

		public static int seed
		{
			get { return s_nSeed; }
			set
			{
				s_nSeed = value;
				s_x = (uint)value;
				s_y = s_x * 1812433253u + 1u;
				s_z = s_y * 1812433253u + 1u;
				s_w = s_z * 1812433253u + 1u;
			}
		}

		static uint Next()
		{
			uint t = s_x ^ (s_x << 11);
			s_x = s_y; s_y = s_z; s_z = s_w;
			s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
			return s_w;
		}

		// 0..1 inclusive.
		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		// min inclusive, max exclusive (min when they are equal).
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (min < max) return min + (int)(Next() % (uint)(max - min));
			return min - (int)(Next() % (uint)(min - max));
		}
		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 v;
				do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
