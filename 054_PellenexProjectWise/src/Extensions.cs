/*
 * Extension helpers for turning two DataTable columns into a dictionary, for adding to a
 * SortedList only when the key is absent (with variants that also reject nulls or a zero key, or
 * format the value first), for looking up a string that falls back to empty, and for writing a
 * SortedList or Dictionary out as text, one line per entry. The methods share no state and can be
 * called in any order.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Pellenex.ProjectWise
{
    public static class Extensions
    {
        /// <summary>
        /// Reads the key and value columns by position from every row. ToDictionary throws on a
        /// duplicate key, and Field&lt;int&gt; throws on a DBNull cell, so the int column must be
        /// filled in every row.
        /// </summary>
        public static Dictionary<int, string> GetDictionaryIntString(this DataTable dt, int iKeyColumnIndex, int iValueColumnIndex)
        {
            return dt.AsEnumerable().ToDictionary<DataRow, int, string>(row => row.Field<int>(iKeyColumnIndex), row => row.Field<string>(iValueColumnIndex));
        }

        /// <summary>
        /// A DBNull key cell becomes a null string, which makes ToDictionary throw; a DBNull value
        /// cell is stored as a null value.
        /// </summary>
        public static Dictionary<string, string> GetDictionaryStringString(this DataTable dt, int iKeyColumnIndex, int iValueColumnIndex)
        {
            return dt.AsEnumerable().ToDictionary<DataRow, string, string>(row => row.Field<string>(iKeyColumnIndex), row => row.Field<string>(iValueColumnIndex));
        }

        /// <summary>
        /// The int value column must hold no DBNull, and string keys must be unique and non-null.
        /// </summary>
        public static Dictionary<string, int> GetDictionaryStringInt(this DataTable dt, int iKeyColumnIndex, int iValueColumnIndex)
        {
            return dt.AsEnumerable().ToDictionary<DataRow, string, int>(row => row.Field<string>(iKeyColumnIndex), row => row.Field<int>(iValueColumnIndex));
        }

        /// <summary>
        /// A missing key and a stored empty string both give string.Empty; a stored null is
        /// returned as null.
        /// </summary>
        public static string SafeGet<TKey>(this SortedList<TKey, string> sortedList, TKey key)
        {
            if (sortedList.ContainsKey(key))
            {
                return sortedList[key];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// An existing entry is left as it is and not overwritten; the return value tells whether
        /// the pair was added.
        /// </summary>
        public static bool AddWithCheck<TKey, TValue>(this SortedList<TKey, TValue> sortedList, TKey key, TValue value)
        {
            if (!sortedList.ContainsKey(key))
            {
                sortedList.Add(key, value);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The null checks run before ContainsKey, so a null key gives false instead of throwing.
        /// For value-type TKey or TValue those checks always pass.
        /// </summary>
        public static bool AddWithCheckNoNullsInKeysOrValues<TKey, TValue>(this SortedList<TKey, TValue> sortedList, TKey key, TValue value)
        {
            if (key != null && value != null && !sortedList.ContainsKey(key))
            {
                sortedList.Add(key, value);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only a zero key is rejected; a zero value is stored. For example (0, 5) gives false, and
        /// (3, 0) is added.
        /// </summary>
        public static bool AddWithCheckNonZero(this SortedList<int, int> sortedList, int key, int value)
        {
            if (key != 0 && !sortedList.ContainsKey(key))
            {
                sortedList.Add(key, value);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// string.Format runs only when the key is absent, so a bad format string throws only for a
        /// new key.
        /// </summary>
        public static bool AddFormat<TKey>(this SortedList<TKey, string> sortedList, TKey key, string formatString, params object[] argList)
        {
            if (!sortedList.ContainsKey(key))
            {
                sortedList.Add(key, string.Format(formatString, argList));
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The format string gets the key as {0} and the value as {1}, with null rendered as empty;
        /// "{0}={1}" on 3 -&gt; "x" gives the line "3=x". Lines follow the list's key order. Any
        /// exception while formatting drops the lines built so far and returns string.Empty.
        /// </summary>
        public static string DumpContents<TKey, TValue>(this SortedList<TKey, TValue> sortedList, string keyFormatString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<TKey, TValue> item in sortedList)
            {
                try
                {
                    string sKey = string.Empty;
                    string sValue = string.Empty;
                    if (item.Key != null)
                    {
                        sKey = item.Key.ToString();
                    }
                    if (item.Value != null)
                    {
                        sValue = item.Value.ToString();
                    }
                    string formattedString = string.Format(keyFormatString, sKey, sValue);
                    sb.AppendLine(formattedString);
                }
                catch { return string.Empty; }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same as the SortedList overload, but the lines follow the dictionary's enumeration
        /// order.
        /// </summary>
        public static string DumpContents<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, string keyFormatString)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<TKey, TValue> item in dictionary)
            {
                try
                {
                    string sKey = string.Empty;
                    string sValue = string.Empty;
                    if (item.Key != null)
                    {
                        sKey = item.Key.ToString();
                    }
                    if (item.Value != null)
                    {
                        sValue = item.Value.ToString();
                    }
                    string formattedString = string.Format(keyFormatString, sKey, sValue);
                    sb.AppendLine(formattedString);
                }
                catch { return string.Empty; }
            }

            return sb.ToString();
        }
    }
}
