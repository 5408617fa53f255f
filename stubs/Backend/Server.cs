// Stands in for the game's own server: an ASP.NET Core minimal API answering what IGBackend asks.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class BackendServer
{
	public static State State;
	static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");

	public static void Main(string[] args)
	{
		WebApplication app = Start(args.Length > 0 ? args[0] : "Resources/IGBackend/config.json");
		Console.WriteLine("Backend stand-in listening on " + app.Urls.First());
		app.WaitForShutdown();
	}

	public static WebApplication Start(string configPath, string url = null)
	{
		JsonNode config = JsonNode.Parse(File.ReadAllText(configPath));
		string gameId = S(config["game_id"]), token = S(config["token"]);
		State = new State(data);

		WebApplicationBuilder builder = WebApplication.CreateBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls((url ?? S(config["url"])).TrimEnd('/'));
		WebApplication app = builder.Build();

		Func<HttpRequest, Task<IResult>> Api(Func<JsonObject, IFormCollection, IResult> handle) => async req =>
		{
			IFormCollection form = req.HasFormContentType ? await req.ReadFormAsync() : null;
			JsonObject j = null;
			try { j = JsonNode.Parse(form?["json"].ToString() ?? "") as JsonObject; } catch (JsonException) { }
			if (j == null)
				return Error("missing json");
			if (S(j["game"]) != gameId || S(j["token"]) != token)
				return Error("wrong game or token");
			if (S(j["hash"]) != Md5("IG" + S(j["game"]) + "SALT_PART_1" + S(j["platform"]) + "Super" + S(j["device"]) + "SALT_PART_2" + token))
				return Error("wrong hash");
			lock (State)
				return handle(j, form);
		};

		app.Map("/", () => Results.Content("<html><body><h1>EXAMPLE STUDIO</h1>Game server stand-in</body></html>", "text/html"));

		app.Map("/login.php", Api((j, form) =>
		{
			JsonObject res = new JsonObject { ["status"] = "ok" };
			string device = S(j["device"]);
			if (!State.Players.TryGetValue(device, out int id))
			{
				State.Players[device] = id = State.Players.Count + 1;
				if (State.Gifts.Count > 0)
					res["gifts"] = State.Gifts.DeepClone();
			}
			res["id"] = id;
			res["country"] = State.Country;
			return Json(res);
		}));

		app.Map("/cloudsave/save.php", Api((j, form) =>
		{
			IFormFile file = form.Files["save"];
			if (file == null)
				return Error("missing save");
			using MemoryStream ms = new MemoryStream();
			file.CopyTo(ms);
			State.Saves[I(j["player"])] = ms.ToArray();
			return Ok();
		}));

		app.Map("/cloudsave/load.php", Api((j, form) =>
			Results.Bytes(State.Saves.GetValueOrDefault(I(j["player"]), Array.Empty<byte>()), "application/octet-stream")));

		app.Map("/highscores/post.php", Api((j, form) =>
		{
			int player = I(j["player"]), mode = I(j["gamemode"]), score = I(j["score"]);
			if (S(j["scorehash"]) != Md5(S(j["player"]) + "SCORE_SALT_PLACEHOLDER" + S(j["gamemode"]) + "SCORE_SALT_PART_2" + S(j["score"])))
				return Error("wrong score hash");
			Score old = State.Scores.Find(s => s.Player == player && s.GameMode == mode);
			if (old == null)
				State.Scores.Add(new Score { Player = player, GameMode = mode, Value = score, Country = I(j["country"]), Time = DateTime.UtcNow });
			else if (score > old.Value)
			{
				old.Value = score;
				old.Time = DateTime.UtcNow;
			}
			return Ok();
		}));

		app.Map("/highscores/list.php", Api((j, form) =>
		{
			int mode = I(j["gamemode"]), start = Math.Max(0, I(j["start"])), count = I(j["count"]), country = I(j["country"]);
			DateTime now = DateTime.UtcNow;
			DateTime since = S(j["time"]) == "today" ? now.Date : S(j["time"]) == "week" ? now.AddDays(-7) : DateTime.MinValue;
			var ranked = State.Scores.Where(s => s.GameMode == mode && s.Time >= since && (country <= 0 || s.Country == country))
				.OrderByDescending(s => s.Value).ThenBy(s => s.Time).ToList();
			JsonArray scores = new JsonArray();
			for (int i = start; i < Math.Min(ranked.Count, start + count); i++)
				scores.Add(new JsonObject { ["rank"] = i + 1, ["score"] = ranked[i].Value, ["name"] = "Player " + ranked[i].Player, ["country_id"] = ranked[i].Country });
			return Json(new JsonObject { ["status"] = "ok", ["scores"] = scores });
		}));

		app.Map("/crosspromo/requestAd.php", Api((j, form) =>
		{
			int w = I(j["w"]), h = I(j["h"]);
			var fit = (from c in State.Campaigns from img in c["images"].AsArray()
				where I(img["w"]) <= w && I(img["h"]) <= h
				orderby I(img["w"]) * I(img["h"]) descending select (c, img)).FirstOrDefault();
			if (fit.c == null)
				return Json(new JsonObject { ["status"] = "none" });
			return Json(new JsonObject { ["status"] = "found", ["campaign"] = I(fit.c["campaign"]), ["image"] = I(fit.img["image"]),
				["w"] = I(fit.img["w"]), ["h"] = I(fit.img["h"]), ["url"] = S(fit.c["url"]) });
		}));

		app.Map("/crosspromo/image.php", (int campaign, int image) => Serve(Path.Combine("crosspromo", campaign + "_" + image + ".png"), "image/png"));

		app.Map("/crosspromo/click.php", Api((j, form) =>
		{
			var key = (I(j["campaign"]), I(j["image"]));
			State.Clicks[key] = State.Clicks.GetValueOrDefault(key) + 1;
			return Ok();
		}));

		app.Map("/hp_special_levels/list.php", () => Serve("special_levels.xml", "text/xml"));
		app.Map("/hp_special_levels/picture.php", (int level) => Serve(Path.Combine("pictures", level + ".png"), "image/png"));
		app.Map("/hp_special_levels/levels/special{level:int}.txt", (int level) => Serve(Path.Combine("levels", "special" + level + ".txt"), "text/plain"));

		app.StartAsync().GetAwaiter().GetResult();
		return app;
	}

	static IResult Serve(string file, string type)
	{
		string path = Path.Combine(data, file);
		return File.Exists(path) ? Results.Bytes(File.ReadAllBytes(path), type) : Results.NotFound();
	}

	static IResult Json(JsonObject o) => Results.Content(o.ToJsonString(), "application/json");
	static IResult Ok() => Json(new JsonObject { ["status"] = "ok" });
	static IResult Error(string message) => Json(new JsonObject { ["status"] = "error", ["message"] = message });
	static string S(JsonNode n) => n == null ? "" : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
	static int I(JsonNode n) => int.TryParse(S(n), out int i) ? i : 0;
	static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
}
