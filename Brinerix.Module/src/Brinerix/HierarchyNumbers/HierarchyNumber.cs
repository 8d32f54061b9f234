/*
 * Represents a dotted sequence of integers such as "1.2.10" and orders such values part by part.
 * FromString parses text into the Numbers array, and ToString joins it back with dots in canonical
 * form. The implicit string conversion goes through the parsing constructor. Compare, which
 * CompareTo also uses, compares numbers rather than text, so "1.10" sorts after "1.9".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Brinerix.HierarchyNumbers {
    public class HierarchyNumber: IComparable, IComparer<HierarchyNumber>{
        public int[] Numbers {get; set; }

        public HierarchyNumber(string hn):this(){
            FromString(hn);
        }

        public HierarchyNumber() {
        }

        public void FromString(string hn) {
            // A null input becomes empty and gives an empty Numbers array. Empty segments are
            // dropped, so "1..2." parses to {1, 2}.
            string[] split = (hn ?? string.Empty).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            Numbers = new int[split.Length];
            for(int i = 0; i < split.Length; i++) {
                int toInt;
                if(int.TryParse(split[i], out toInt)){
                    Numbers[i] = toInt;
                } else {
                    // Any segment that is not an int, such as the "a" in "1.a", aborts with the
                    // whole input in the message. Numbers already holds the new, partly filled
                    // array when this throws.
                    throw new InvalidCastException(string.Format("{0} is not a HierarchyNumber",hn));
                }
            }
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder(10);
            // Null Numbers, as left by the default constructor, yields an empty string.
            if (Numbers != null) {
                for (int i = 0; i < Numbers.Length; i++) {
                    if (i != 0) sb.Append(".");
                    sb.Append(Numbers[i].ToString());
                }
            }

            return sb.ToString();
        }

        public int Compare(HierarchyNumber x, HierarchyNumber y) {
            if (x == null && y == null) return 0;

            // A non-null x sorts after a null y or one with null Numbers (one with null Numbers
            // after a null y only). A null x with a non-null y throws here.
            if (x.Numbers != null) {
                if (y != null && y.Numbers != null) {
                    // The shared prefix is compared element by element, then the shorter sequence
                    // sorts first: "1.2" against "1.2.1" returns 2 - 3 = -1.
                    int len = Math.Min(x.Numbers.Length, y.Numbers.Length);
                    for (int i = 0; i < len; i++) {
                        // Only the sign matters; for "1.9" against "1.10" it is 9 - 10 = -1.
                        var result = x.Numbers[i] - y.Numbers[i];
                        if (result != 0) return result;
                    }
                    return x.Numbers.Length - y.Numbers.Length;
                }
                return 1;
            }
            return y == null ? 1 : y.Numbers != null ? -1 : 0;
        }

        public int CompareTo(object obj) {
            // Casting throws InvalidCastException for other types. A null obj compares as a null
            // y, so this instance then sorts after it in both branches of Compare.
            return Compare(this, (HierarchyNumber)obj);
        }

        /// <summary>
        /// Lets a string be assigned directly. A null string yields an empty Numbers array, and
        /// malformed text throws from FromString.
        /// </summary>
        public static implicit operator HierarchyNumber(string hn) {
            return new HierarchyNumber(hn);
        }
    }
}
