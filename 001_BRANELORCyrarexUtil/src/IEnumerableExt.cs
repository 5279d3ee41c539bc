using System;
using System.Collections.Generic;

namespace BRANELOR.Cyrarex.Util
{
    /// <summary>
    ///  Cyrarex IEnumerable Methods
    ///  
    ///  Project: Core Utility
    ///
    /// @project Core Utility
    /// @since 8.4.2
    /// </summary>
    /// <remarks>
    /// This class provides a few sort of random extension methods for IEnumerables.
    /// </remarks>
    public static class IEnumerableExt
    {
        /// <summary>
        /// Returns an enumerable containing the single item provided.
        /// 
        /// Users can use this method to impose an IEnumerable interface
        /// on a single item.
        /// </summary>
        /// <typeparam name="T">Generic type of the item.</typeparam>
        /// <param name="Single">The item(s) to be enumerated.</param>
        /// <returns>An IEnumerable access to the item.</returns>
        /// <example>
        /// <para>There are a lot of routines in Cyrarex that would be much easier
        /// to develop if we could just apply some kind of manipulation to a single
        /// item instead of having to write a loop.</para>
        /// 
        /// <para>This method can be used to apply some function across all of the
        /// list items in a methods input parameters.</para>
        /// 
        /// <para>For example, if you create a Query method that allows the users
        /// to send multiple search parameters, then you can run a Query call
        /// for each item in 'Search.'</para>
        /// 
        /// <para><code>
        /// public void Query(String Search)
        /// { 
        ///     foreach (String S in Search.AsEnumerable())
        ///     {
        ///         select * where Location like S;
        ///     }
        /// }
        /// </code></para>
        /// 
        /// <para>What happens is that 'AsEnumerable' will create a list
        /// of length 1 out of the single search string, and then the Foreach
        /// will loop on that single item instead of trying to decompose
        /// the input parameter item by character. So, you end up with
        /// <code>
        ///     select * where Location like 'Search';
        /// </code>
        /// instead of the character sequence:
        /// <code>
        ///     select * where Location like 'S';
        ///     select * where Location like 'e';
        ///     select * where Location like 'a';
        ///     ... etc ...
        /// </code></para>
        /// 
        /// <para>In this way, users can save enormous amounts of time writing
        /// a lot of code, when the execution of this method can be done within
        /// its own class definition.</para>
        /// </example>
        public static IEnumerable<T> AsEnumerable<T>(this T Single) { yield return Single; }
    } // End IEnumExt class
} // End namespace
