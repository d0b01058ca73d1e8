/*
 * Solves a right-angled triangle from the two values most recently set. Each setter records its
 * value in known and moves its kind to the end of order, dropping the oldest once three are held.
 * Solve then rebuilds values from known, and the getters read values, returning NaN for anything
 * not yet derived.
 */
using System;
using System.Collections.Generic;

namespace AlveFen.Common.Geometry
{
    /// <summary>
    /// A right-angled triangle: Alpha lies opposite the Opposite side, Beta opposite the Adjacent side, angles in radians.
    /// The last two values set (at least one a side) determine the others; unknown values are NaN.
    /// </summary>
    public class RightAngledTriangle
    {
        public enum VType { Opposite, Adjacent, Hypotenuse, Alpha, Beta }

        /// <summary>
        /// known holds at most the two latest inputs, values holds those inputs plus everything
        /// Solve derived, and order lists the input kinds oldest first.
        /// </summary>
        private readonly Dictionary<VType, double> known = new Dictionary<VType, double>();
        private readonly Dictionary<VType, double> values = new Dictionary<VType, double>();
        private readonly List<VType> order = new List<VType>();

        public virtual double Opposite { get { return GetValue(VType.Opposite); } set { SetValue(VType.Opposite, value); } }

        public virtual double Adjacent { get { return GetValue(VType.Adjacent); } set { SetValue(VType.Adjacent, value); } }

        public virtual double Hypotenuse { get { return GetValue(VType.Hypotenuse); } set { SetValue(VType.Hypotenuse, value); } }

        public virtual double Alpha { get { return GetValue(VType.Alpha); } set { SetValue(VType.Alpha, value); } }

        public virtual double Beta { get { return GetValue(VType.Beta); } set { SetValue(VType.Beta, value); } }

        public static double DegreesToRadians(double degrees) => degrees * Math.PI / 180d;

        public static double RadiansToDegrees(double radians) => radians * 180d / Math.PI;

        public void Clear()
        {
            known.Clear();
            order.Clear();
            values.Clear();
        }

        protected void SetValue(VType type, double value)
        {
            // Setting a kind again moves it to the newest place, and a third distinct kind evicts
            // the oldest: setting Opposite, Adjacent, then Hypotenuse keeps Adjacent and
            // Hypotenuse.
            order.Remove(type);
            order.Add(type);
            if (order.Count > 2)
            {
                known.Remove(order[0]);
                order.RemoveAt(0);
            }
            known[type] = value;
            Solve();
        }

        private double GetValue(VType type)
        {
            return values.TryGetValue(type, out var value) ? value : double.NaN;
        }

        private double Known(VType type)
        {
            return known.TryGetValue(type, out var value) ? value : double.NaN;
        }

        private void Solve()
        {
            values.Clear();
            foreach (var pair in known)
                values[pair.Key] = pair.Value;
            // With fewer than two inputs only the set value is readable; the rest stay NaN.
            if (known.Count < 2)
                return;
            double a = Known(VType.Opposite), b = Known(VType.Adjacent), c = Known(VType.Hypotenuse);
            // A known Beta is turned into alpha because the side formulas below use alpha alone;
            // with no angle known, alpha is NaN.
            double alpha = known.ContainsKey(VType.Alpha) ? Known(VType.Alpha) : Math.PI / 2 - Known(VType.Beta);
            if (!double.IsNaN(alpha))
            {
                if (!double.IsNaN(a)) { b = a / Math.Tan(alpha); c = a / Math.Sin(alpha); }
                else if (!double.IsNaN(b)) { a = b * Math.Tan(alpha); c = b / Math.Cos(alpha); }
                else if (!double.IsNaN(c)) { a = c * Math.Sin(alpha); b = c * Math.Cos(alpha); }
            }
            else
            {
                // Two sides known: Pythagoras gives the third. For example, Opposite 3 and
                // Adjacent 4 give Hypotenuse 5, alpha atan2(3,4) ≈ 0.6435 and Beta ≈ 0.9273.
                if (double.IsNaN(c)) c = Math.Sqrt(a * a + b * b);
                else if (double.IsNaN(b)) b = Math.Sqrt(c * c - a * a);
                else a = Math.Sqrt(c * c - b * b);
                alpha = Math.Atan2(a, b);
            }
            values[VType.Opposite] = a;
            values[VType.Adjacent] = b;
            values[VType.Hypotenuse] = c;
            values[VType.Alpha] = alpha;
            values[VType.Beta] = Math.PI / 2 - alpha;
        }
    }
}
