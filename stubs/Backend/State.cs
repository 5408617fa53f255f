// Stands in for the game's own server: the data it keeps in memory while it runs (BackendServer.State).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

public class State
{
	public int Country;
	public JsonObject Gifts;
	public JsonArray Campaigns;
	public Dictionary<string, int> Players = new Dictionary<string, int>();
	public Dictionary<int, byte[]> Saves = new Dictionary<int, byte[]>();
	public List<Score> Scores = new List<Score>();
	public Dictionary<(int Campaign, int Image), int> Clicks = new Dictionary<(int Campaign, int Image), int>();

	public State(string dataDir)
	{
		Country = (int)JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "settings.json")))["country"];
		Gifts = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "gifts.json"))).AsObject();
		Campaigns = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "campaigns.json"))).AsArray();
	}
}

public class Score
{
	public int Player, GameMode, Value, Country;
	public DateTime Time;
}
