// Stand-in for the Google Play Games plug-in: a local player signs in, scores are kept in Instance.Scores,
// saved games in SavedGame.cs. Test switch: PlayGamesPlatform.TestDecline (the player declines sign-in /
// is signed out).
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public bool IsSavedGamesEnabled { get; private set; }

		public class Builder
		{
			bool mSavedGames;

			public Builder EnableSavedGames()
			{
				mSavedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration { IsSavedGamesEnabled = mSavedGames };
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		public static bool TestDecline;

		static PlayGamesPlatform sInstance;

		public static PlayGamesPlatform Instance => sInstance ??= new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build());

		readonly LocalUser mUser = new LocalUser();
		public readonly List<(string board, long score)> Scores = new List<(string, long)>();

		PlayGamesPlatform(PlayGamesClientConfiguration config)
		{
			SavedGame = new SavedGameClient(config.IsSavedGamesEnabled, mUser);
		}

		public static void InitializeInstance(PlayGamesClientConfiguration config)
		{
			sInstance = new PlayGamesPlatform(config);
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser => mUser;

		public ISavedGameClient SavedGame { get; }

		/// <summary>
		/// Keeps the score in the local Scores list, and only while signed in, instead of posting
		/// it to the Play Games leaderboard.
		/// </summary>
		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (mUser.authenticated)
				Scores.Add((board, score));
			callback?.Invoke(mUser.authenticated);
		}

		class LocalUser : ILocalUser
		{
			bool mSignedIn;

			public bool authenticated => mSignedIn && !TestDecline;
			/// <summary>
			/// Gives the computer's login name rather than the player's Play Games display name.
			/// </summary>
			public string userName => authenticated ? Environment.UserName : "";

			public void Authenticate(Action<bool> callback)
			{
				mSignedIn = !TestDecline;
				callback(mSignedIn);
			}
		}
	}
}
