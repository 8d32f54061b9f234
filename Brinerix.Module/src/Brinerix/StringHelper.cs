using System.Text;

namespace Brinerix {
	public static class StringHelper {
		/// <summary>
		/// Increments the last digit or letter and carries leftward, keeping each character's
		/// class, e.g. "A9" becomes "B0" and "Az" becomes "Ba". Other characters are skipped. A
		/// full carry wraps with no new character, so "99" becomes "00".
		/// </summary>
		public static string IncrementString(string s) {
			if(string.IsNullOrEmpty(s))
				return "A";

			StringBuilder sb = new StringBuilder(s);
			char upperBound, lowerBound;
			for(int i = s.Length; --i >= 0; ) {
				if(char.IsDigit(sb[i])) {
					upperBound = '9';
					lowerBound = '0';
				} else if(char.IsLower(sb[i])) {
					upperBound = 'z';
					lowerBound = 'a';
				} else if(char.IsUpper(sb[i])) {
					upperBound = 'Z';
					lowerBound = 'A';
				} else
					continue;
				sb[i]++;
				if(sb[i] > upperBound) {
					sb[i] = lowerBound;
					continue;
				} else
					break;
			}

			return sb.ToString();
		}
	}
}
