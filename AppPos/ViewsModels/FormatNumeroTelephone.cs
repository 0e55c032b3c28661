/*
 * Extension method that inserts spaces into a phone number string at fixed indexes. It skips an
 * index that already holds the separator, so already formatted input comes back unchanged, and
 * null or whitespace input gives an empty string.
 */
using System.Collections.Generic;

namespace AppPos.ViewsModels
{
    public static class FormatNumeroTelephone
    {
        public static string FormatNumero(this string Param)
        {
            if (string.IsNullOrEmpty(Param) || string.IsNullOrWhiteSpace(Param))
                return "";

            // Indexes refer to the string as it grows: for "612345678", inserting at 3, 6 and 9
            // gives "612 345678", then "612 34 5678", then "612 34 56 78". A string no longer than
            // the index is left alone there, so "612" gets no space.
            foreach (var pair in positions)
            {
                if (Param.Length >= (pair.Key + 1))
                {
                    string value = pair.Value.ToString();

                    if (Param.Substring(pair.Key, 1) != value)
                        Param = Param.Insert(pair.Key, value);
                }
            }

            return Param;
        }

        private static IDictionary<int, char> positions = new Dictionary<int, char>
                  {
                        {3, ' '},
                        {6, ' '},
                        {9, ' ' }
                  };

        /// <summary>
        /// Rebuilds positions from Mask, keying each non-'X' character by its index; the current
        /// Mask yields the same three space entries as the initializer.
        /// </summary>
        private static void SetPositions()
        {
            Dictionary<int, char> pos = new Dictionary<int, char>();
            for (int i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                    pos.Add(i, Mask[i]);
            }

            positions = pos;
        }

        private static string Mask = "XXX XX XX XX";
    }
}
