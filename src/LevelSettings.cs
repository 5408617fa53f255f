using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Which in-game shop items each level offers, from Resources/levelsettings.txt: a header
/// "level <item ids>", then rows "<level number or default> <1 or 0 per item>". A level without a row
/// takes the default row.
/// </summary>
public class LevelSettings
{
	static LevelSettings instance;

	private string[] items;
	private Dictionary<string, string[]> rows = new Dictionary<string, string[]>();

	public static LevelSettings Ptr()
	{
		if (instance == null)
		{
			instance = new LevelSettings();
			foreach (string line in Resources.Load<TextAsset>("levelsettings").text.Split('\n'))
			{
				string[] cells = line.Split(new char[] { ' ', '\t', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
				if (cells.Length == 0) continue;
				if (instance.items == null) instance.items = cells;
				else instance.rows[cells[0]] = cells;
			}
		}
		return instance;
	}

	public bool GetValue(int level, string itemId)
	{
		string[] row;
		if (!rows.TryGetValue(level.ToString(), out row)) row = rows["default"];
		int column = System.Array.IndexOf(items, itemId);
		return column > 0 && row[column] == "1";
	}
}
