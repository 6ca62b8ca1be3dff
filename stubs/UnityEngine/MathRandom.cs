// Stand-in for UnityEngine.Random: a seedable xorshift128 generator with Unity's ranges and shapes.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            /// <summary>
            /// These fields are public here, while Unity keeps them private, so code that reads
            /// them compiles only against this stub.
            /// </summary>
            public int s0, s1, s2, s3;
        }

        static uint s0, s1, s2, s3;
        /// <summary>
        /// The lock lets every generator call run from any thread. Unity's Random rejects calls
        /// made off the main thread.
        /// </summary>
        static readonly object gate = new object();

        static Random() { InitState(Environment.TickCount ^ Guid.NewGuid().GetHashCode()); }

        public static void InitState(int seed)
        {
            lock (gate)
            {
                // Spread the seed over the four words (Mersenne-Twister style initialisation).
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
                if ((s0 | s1 | s2 | s3) == 0) s3 = 1;
            }
        }

        public static State state
        {
            get { lock (gate) return new State { s0 = (int)s0, s1 = (int)s1, s2 = (int)s2, s3 = (int)s3 }; }
            set { lock (gate) { s0 = (uint)value.s0; s1 = (uint)value.s1; s2 = (uint)value.s2; s3 = (uint)value.s3; if ((s0 | s1 | s2 | s3) == 0) s3 = 1; } }
        }

        static uint NextUInt()
        {
            lock (gate)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1; s1 = s2; s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        // Uniform in [0, 1], both ends included.
        static float NextFloat() => (NextUInt() & 0x7FFFFFu) / 8388607f;

        public static float value => NextFloat();

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat();
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // Max is exclusive; when max < min the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + (long)(NextUInt() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(NextUInt() % (ulong)((long)minInclusive - maxExclusive)));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                return dir * (float)Math.Pow(NextFloat(), 1.0 / 3.0);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = NextFloat() * Mathf.PI * 2f;
                float r = (float)Math.Sqrt(NextFloat());
                return new Vector2((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = NextFloat() * 2f - 1f;
                float angle = NextFloat() * Mathf.PI * 2f;
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
            }
        }

        // Uniformly distributed rotation (Shoemake's method).
        public static Quaternion rotationUniform
        {
            get
            {
                double u1 = NextFloat(), u2 = NextFloat() * Math.PI * 2, u3 = NextFloat() * Math.PI * 2;
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
        public static Quaternion rotation => rotationUniform;

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
            => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, NextFloat()), s = Mathf.Lerp(saturationMin, saturationMax, NextFloat()), v = Mathf.Lerp(valueMin, valueMax, NextFloat());
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, NextFloat());
            return c;
        }
    }
}
