/*
 * Compares and hashes strings after trimming the given characters from both ends, so "abc" and "
 * abc  " compare equal under a comparer built with no characters. The StringComparison chosen at
 * construction selects one of the framework StringComparer instances, and compare and hash both
 * trim their arguments before delegating to it, which keeps GetHashCode consistent with Equals.
 * The non-generic members cast with as, so non-string values are handled as null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    /// 比较前先去掉字符串前后指定字符的字符串比较器
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class TrimmingStringComparer : IComparer<string>, IEqualityComparer<string>, IComparer, IEqualityComparer
    {
        private char[] _charsToTrim;

        private StringComparer _comparer;

        /// <summary>
        /// 构造函数
        /// </summary>
        public TrimmingStringComparer(StringComparison comparison, params char[] charsToTrim)
        {
            _charsToTrim = charsToTrim;
            switch (comparison)
            {
                case StringComparison.CurrentCulture:
                    _comparer = StringComparer.CurrentCulture;
                    break;
                case StringComparison.CurrentCultureIgnoreCase:
                    _comparer = StringComparer.CurrentCultureIgnoreCase;
                    break;
                case StringComparison.InvariantCulture:
                    _comparer = StringComparer.InvariantCulture;
                    break;
                case StringComparison.InvariantCultureIgnoreCase:
                    _comparer = StringComparer.InvariantCultureIgnoreCase;
                    break;
                case StringComparison.Ordinal:
                    _comparer = StringComparer.Ordinal;
                    break;
                // Any value not listed above, OrdinalIgnoreCase included, gets the ordinal
                // ignore-case comparer.
                default:
                    _comparer = StringComparer.OrdinalIgnoreCase;
                    break;
            }
        }

        /// <summary>
        /// Each of these static properties builds a new instance on every read, with no characters
        /// given, so whitespace is trimmed.
        /// </summary>
        public static TrimmingStringComparer CurrentCulture
        {
            get
            {
                return new TrimmingStringComparer(StringComparison.CurrentCulture);
            }
        }

        public static TrimmingStringComparer CurrentCultureIgnoreCase
        {
            get
            {
                return new TrimmingStringComparer(StringComparison.CurrentCultureIgnoreCase);
            }
        }

        public static TrimmingStringComparer InvariantCulture
        {
            get
            {
                return new TrimmingStringComparer(StringComparison.InvariantCulture);
            }
        }

        public static TrimmingStringComparer InvariantCultureIgnoreCase
        {
            get
            {
                return new TrimmingStringComparer(StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public static TrimmingStringComparer Ordinal
        {
            get
            {
                return new TrimmingStringComparer(StringComparison.Ordinal);
            }
        }

        public static TrimmingStringComparer OrdinalIgnoreCase
        {
            get
            {
                return new TrimmingStringComparer(StringComparison.OrdinalIgnoreCase);
            }
        }

        #region IComparer接口

        /// <summary>
        /// Non-string arguments become null through as; the framework comparer orders null before
        /// any string.
        /// </summary>
        public int Compare(object x, object y)
        {
            return this.Compare(x as string, y as string);
        }
        #endregion

        #region IEqualityComparer
        bool IEqualityComparer.Equals(object x, object y)
        {
            return this.Equals(x as string, y as string);
        }

        public int GetHashCode(object obj)
        {
            return this.GetHashCode(obj as string);
        }
        #endregion

        #region IEqualityComparer<string>接口
        public int Compare(string x, string y)
        {
            return this._comparer.Compare(this.TrimString(x), this.TrimString(y));
        }

        /// <summary>
        /// Equality is Compare returning 0, so it follows the same trimmed, culture or ordinal
        /// rules.
        /// </summary>
        public bool Equals(string x, string y)
        {
            return this.Compare(x, y) == 0;
        }

        public int GetHashCode(string str)
        {
            // Hashing the trimmed string gives equal hashes to strings that Equals treats as
            // equal; a null argument reaches the framework comparer's GetHashCode, which throws
            // ArgumentNullException.
            return this._comparer.GetHashCode(this.TrimString(str));
        }
        #endregion IEqualityComparer<string>接口

        /// <summary>
        /// 去掉字符串前后的指定字符（未指定时为空白字符）。
        /// </summary>
        private string TrimString(string str)
        {
            if (str != null)
            {
                return str.Trim(this._charsToTrim);
            }
            return null;
        }

    }
}
