/*
 * Small extension helpers for cutting and ending strings, wrapping one item as a sequence, and
 * raising events.
 */
using System;
using System.Collections.Generic;

namespace RenleNo.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// The first count characters, or the whole string when it is shorter.
        /// </summary>
        public static string Left(this string value, int count)
        {
            // A count at or above the length returns the same string; for example,
            // "abcdef".Left(3) is "abc".
            return value.Length <= count ? value : value.Substring(0, count);
        }

        public static string IncludeTrailingBackslash(this string value)
        {
            // Adds a backslash only when none is there, so E: becomes E:\ and E:\ stays as it is.
            return value.EndsWith("\\") ? value : value + "\\";
        }
    }

    public static class SequenceExtensions
    {
        public static IEnumerable<T> ToSequence<T>(this T item)
        {
            // A lazy iterator that yields the item once, even when it is null.
            yield return item;
        }
    }

    public static class EventExtensions
    {
        public static void Raise(this EventHandler handler, object sender, EventArgs args)
        {
            // A null handler means no subscribers, so raising does nothing.
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
