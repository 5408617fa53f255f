/*
 * Loads the key table once, on the first lookup, and then only reads the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts from Resources/strings.txt, one KEY=Text a line.
/// </summary>
public static class Localization
{
	static Dictionary<string, string> mStrings;

	public static string GetLocalizedString(string key)
	{
		if (mStrings == null)
		{
			mStrings = new Dictionary<string, string>();
			TextAsset file = Resources.Load<TextAsset>("strings");
			if (file != null)
			{
				foreach (string line in file.text.Split('\n'))
				{
					int i = line.IndexOf('=');
					// Skips lines without '=' or with nothing before it; a repeated key keeps its
					// last value.
					if (i > 0)
					{
						mStrings[line.Substring(0, i).Trim()] = line.Substring(i + 1).TrimEnd('\r');
					}
				}
			}
		}
		string text;
		// Unknown keys come back unchanged.
		return mStrings.TryGetValue(key, out text) ? text : key;
	}
}
