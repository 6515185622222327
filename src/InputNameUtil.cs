/*
 * Filters name text down to allowed characters using range checks on char values; each method
 * tests one group of ranges.
 */
using System;
using UnityEngine;

public class InputNameUtil : MonoBehaviour
{
	public static string validString(string str)
	{
		string validChars = string.Empty;
		foreach (char c in str)
		{
			// A char equal to 65532 throws away everything kept so far and restarts the result
			// with that char. Otherwise a char is kept only if one of the group tests accepts it;
			// for example "ab!1" becomes "ab1".
			if (65532 == c)
			{
				validChars = string.Empty;
				validChars += c.ToString ();
			}
			else if (IsHiragana(c) || IsFullwidthKatakana(c) || IsKanji(c) || IsLatin(c) || Char.IsDigit(c))
			{
				if (65532 == c)
				{
					validChars = string.Empty;
					validChars += c.ToString ();
				}
				validChars += c.ToString();
			}
		}
		return validChars;
	}

	public static bool IsHiragana(char c)
	{
		return (12353 <= c && c <= 12447) || c == 12540 || c == 12448;
	}

	public static bool IsFullwidthKatakana(char c)
	{
		return (12448 <= c && c <= 12543) || (12784 <= c && c <= 12799) || (12441 <= c && c <= 12444);
	}

	public static bool IsKanji(char c)
	{
		return (19968 <= c && c <= 40911) || (63744 <= c && c <= 64255) || (13312 <= c && c <= 19903);
	}

	public static bool IsLatin(char c)
	{
		return ('A' <= c && c <= 'Z') || ('\uff21' <= c && c <= '\uff3a') || ('a' <= c && c <= 'z') || ('\uff41' <= c && c <= '\uff5a');
	}
}
