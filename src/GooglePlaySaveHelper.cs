using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;

namespace IGBackendPlugin
{
	/// <summary>
	/// Saved games through Google Play Games: each call opens the named save, then writes or reads
	/// its bytes, and hands the status to the callback.
	/// </summary>
	public static class GooglePlaySaveHelper
	{
		static void Open(string name, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(name, DataSource.ReadCacheOrNetwork,
				ConflictResolutionStrategy.UseLongestPlaytime, callback);
		}

		public static void SaveGame(string name, byte[] data, Action<SavedGameRequestStatus> callback)
		{
			Open(name, (status, game) =>
			{
				if (status != SavedGameRequestStatus.Success)
				{
					callback(status);
					return;
				}
				PlayGamesPlatform.Instance.SavedGame.CommitUpdate(game, new SavedGameMetadataUpdate.Builder().Build(), data,
					(commitStatus, closed) => callback(commitStatus));
			});
		}

		public static void LoadGame(string name, Action<SavedGameRequestStatus, byte[]> callback)
		{
			Open(name, (status, game) =>
			{
				if (status != SavedGameRequestStatus.Success)
				{
					callback(status, null);
					return;
				}
				PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, callback);
			});
		}
	}
}
