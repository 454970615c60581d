/*
 * String helpers that strip bracketed markup, replace several substrings with one value, normalise
 * or remove line breaks, and split text while keeping the separators.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System;
public static partial class Extensions
{
    public static string RemoveBBCode(this string s)
    {
        // Removes each bracketed run that has at least one character and no closing bracket
        // inside. Example: "[b]Hi[/b]" becomes "Hi", while "[]" is kept.
        return Regex.Replace(s, @"\[[^]]+\]", string.Empty);
    }

    public static string Replace(this string s, string to, params string[] finds)
    {
        for (var i = 0; i < finds.Length; ++i)
        {
            // Replacements run in argument order, so an earlier find can change what a later one
            // matches.
            s = s.Replace(finds[i], to);
        }
        return s;
    }
    public static string ReplaceNewLine(this string s)
    {
        // CRLF is collapsed first so it does not become a carriage return followed by a newline.
        // Example: "a\r\nb" becomes "a", newline, "b".
        return s.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
    }
    public static string RemoveNewLine(this string s)
    {
        // Uses the multi-find Replace above with an empty target. A lone carriage return is kept.
        return s.Replace(string.Empty, Environment.NewLine, "\r\n", "\n");
    }

	/// <summary>
	/// Example: "a,b,,c" split on ',' gives "a", ",", "b", ",", ",", "c". Each separator becomes a
	/// one-character entry and no empty strings are produced.
	/// </summary>
	public static string[] SplitAndKeep(this string s, params char[] separator)
    {
        var results = new List<string>();
        var builder = new StringBuilder();
        foreach (var ch in s)
        {
            if (SeparatorInList(ch, separator))
            {
                if (builder.Length > 0)
                {
                    results.Add(builder.ToString());
                    builder.Length = 0;
                }
                results.Add(new string(ch, 1));
            }
            else
            {
                builder.Append(ch);
            }
        }
        if (builder.Length > 0)
        {
            results.Add(builder.ToString());
        }
        return results.ToArray();
    }

    private static bool SeparatorInList(char ch, char[] separator)
    {
        for (var i = 0; i < separator.Length; ++i)
        {
            if (ch.Equals(separator[i]))
            {
                return true;
            }
        }
        return false;
    }
}
