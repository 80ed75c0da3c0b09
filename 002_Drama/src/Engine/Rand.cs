/*
 * Wraps one shared System.Random with range, chance and selection helpers used across the engine.
 * Integer ranges include both ends. Overloads taking an explicit Random let callers use their own
 * reproducible stream instead of the shared one. Seed and Reseed replace the shared generator,
 * which changes every later result of the functions that use it.
 */
using System;

namespace Engine {
    public static class Rand {
        public static Random rnd = new Random();
        public static void Reseed() {
            rnd = new Random();
        }
        /// <summary>
        /// A fixed seed makes every later call on the shared generator repeat the same sequence.
        /// </summary>
        public static void Seed(int seed) {
            rnd = new Random(seed);
        }
        /// <summary>
        /// Result lies in [a, b): b itself is never returned.
        /// </summary>
        public static float Rnd(float a, float b) { return a + (float)(rnd.NextDouble() * (b - a)); }
        /// <summary>
        /// Inclusive on both ends: Rnd(1, 3) gives 1, 2 or 3. If b is below a it returns a instead
        /// of throwing.
        /// </summary>
        public static int Rnd(int a, int b) { return (b >= a) ? a + rnd.Next(b - a + 1) : a; }
        /// <summary>
        /// Compares two independent draws, so the larger l2 is relative to l1, the more often this
        /// returns true.
        /// </summary>
        public static bool Check(int l1, int l2) { return Rnd(0, l1) <= Rnd(0, l2); }
        public static float Rnd(System.Random rnd, float a, float b) { return a + (float)(rnd.NextDouble() * (b - a)); }
        /// <summary>
        /// Unlike the shared-generator version, this has no b &lt; a guard, so the bound passed to
        /// Next must not be negative.
        /// </summary>
        public static int Rnd(System.Random rnd, int a, int b) { return a + rnd.Next(b - a + 1); }
        /// <summary>
        /// RndSafe variants return null for a null or empty collection, which is why T must be a
        /// reference type.
        /// </summary>
        public static T RndSafe<T>(System.Random rnd, System.Collections.Generic.List<T> list) where T : class { return (list == null || list.Count == 0) ? null : list[Rnd(rnd, 0, list.Count - 1)]; }
        public static T RndSafe<T>(System.Random rnd, T[] list) where T : class { return (list == null || list.Length == 0) ? null : list[Rnd(rnd, 0, list.Length - 1)]; }
        public static T Rnd<T>(System.Random rnd, System.Collections.Generic.List<T> list) { return list[Rnd(rnd, 0, list.Count - 1)]; }
        public static T Rnd<T>(System.Random rnd, T[] list) { return list[Rnd(rnd, 0, list.Length - 1)]; }
        public static T RndSafe<T>(this System.Collections.Generic.List<T> list) where T : class { return (list == null || list.Count == 0) ? null : list[Rnd(rnd, 0, list.Count - 1)]; }
        public static T Rnd<T>(System.Collections.Generic.List<T> list) { return list[Rnd(rnd, 0, list.Count - 1)]; }
        public static T RndSafe<T>(this T[] list) where T : class { return (list == null || list.Length == 0) ? null : list[Rnd(rnd, 0, list.Length - 1)]; }
        public static T Rnd<T>(T[] list) { return list[Rnd(rnd, 0, list.Length - 1)]; }

        /// <summary>
        /// Wraps a single excluded item in a list and defers to the list-based overload.
        /// </summary>
        public static System.Collections.Generic.List<T> RndFloat<T>(this System.Collections.Generic.List<T> list, float cnt, T exclude) {
            var ll = new System.Collections.Generic.List<T>();
            ll.Add(exclude);
            return RndFloat(list, cnt, ll);
        }
        public static System.Collections.Generic.List<T> RndCount<T>(this System.Collections.Generic.List<T> list, int cnt, T exclude) {
            var ll = new System.Collections.Generic.List<T>();
            ll.Add(exclude);
            return RndCount(list, cnt, ll);
        }
        public static System.Collections.Generic.List<T> RndFloat<T>(this System.Collections.Generic.List<T> list, float cnt, System.Collections.Generic.List<T> exclude = null) {

            // The fraction is taken of the full list and truncated: 0.5 of 7 items asks for 3.
            return RndCount(list, (int)(cnt * list.Count), exclude);
        }
        /// <summary>
        /// Draws without replacement from a copy, so the source list is untouched. Each exclude
        /// entry removes one matching item, and fewer than cnt items come back when the copy runs
        /// out.
        /// </summary>
        public static System.Collections.Generic.List<T> RndCount<T>(this System.Collections.Generic.List<T> list, int cnt, System.Collections.Generic.List<T> exclude = null) {
            var res = new System.Collections.Generic.List<T>();
            if (cnt <= 0) return res;
            if (list != null && list.Count > 0) {
                var tmp = new System.Collections.Generic.List<T>(list);
                if (exclude != null) {
                    foreach (var e in exclude) tmp.Remove(e);
                }
                while (cnt-- > 0 && tmp.Count > 0) {
                    var ni = Rnd(0, tmp.Count - 1);
                    res.Add(tmp[ni]);
                    tmp.RemoveAt(ni);
                }
            }
            return res;
        }
        public static char Rnd(string str) { return str[Rnd(0, str.Length - 1)]; }

        /// <summary>
        /// True with odds 1 in max + 1: the default max of 1 gives 50%, and Chance(3) gives 25%.
        /// </summary>
        public static bool Chance(int max = 1) { return Rnd(0, max) == 0; }
        public static bool Chance(System.Random rnd, int max = 1) { return Rnd(rnd, 0, max) == 0; }
        /// <summary>
        /// Rnd(0, 99) has 100 outcomes, so percents maps directly to a probability; 0 never
        /// succeeds and 100 always does.
        /// </summary>
        public static bool Prob(int percents) {
            return Rnd(0, 99) < percents;
        }
    }
}
