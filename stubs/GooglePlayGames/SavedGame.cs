// Stand-in for the Google Play Games saved-game API: saves are files under Application.persistentDataPath/GooglePlayGames/.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus { Success, AuthenticationError, BadInputError, InternalError }

	public enum DataSource { ReadCacheOrNetwork }

	public enum ConflictResolutionStrategy { UseLongestPlaytime }

	public interface ISavedGameMetadata
	{
		string Filename { get; }
		bool IsOpen { get; }
	}

	public class SavedGameMetadataUpdate
	{
		public class Builder
		{
			public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate();
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
	}

	class SavedGameMetadata : ISavedGameMetadata
	{
		public string Filename { get; set; }
		public bool IsOpen { get; set; }
	}

	class SavedGameClient : ISavedGameClient
	{
		readonly bool mEnabled;
		readonly ILocalUser mUser;

		public SavedGameClient(bool enabled, ILocalUser user)
		{
			mEnabled = enabled;
			mUser = user;
		}

		static string PathOf(ISavedGameMetadata metadata) => Path.Combine(Application.persistentDataPath, "GooglePlayGames", metadata.Filename);

		/// <summary>
		/// Source and resolutionStrategy are ignored. No cloud snapshot or conflict is looked up:
		/// the metadata just names a local file.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (!mUser.authenticated)
				callback(SavedGameRequestStatus.AuthenticationError, null);
			else if (!mEnabled)
				callback(SavedGameRequestStatus.InternalError, null);
			else if (string.IsNullOrEmpty(filename))
				callback(SavedGameRequestStatus.BadInputError, null);
			else
				callback(SavedGameRequestStatus.Success, new SavedGameMetadata { Filename = filename, IsOpen = true });
		}

		/// <summary>
		/// The real client applies the description and played-time changes in updateForMetadata;
		/// this stub ignores that argument.
		/// </summary>
		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (metadata?.IsOpen != true)
			{
				callback(SavedGameRequestStatus.BadInputError, metadata);
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(PathOf(metadata)));
			File.WriteAllBytes(PathOf(metadata), updatedBinaryData);
			((SavedGameMetadata)metadata).IsOpen = false;
			callback(SavedGameRequestStatus.Success, metadata);
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			if (metadata?.IsOpen != true)
				completedCallback(SavedGameRequestStatus.BadInputError, null);
			else
				completedCallback(SavedGameRequestStatus.Success, File.Exists(PathOf(metadata)) ? File.ReadAllBytes(PathOf(metadata)) : new byte[0]);
		}
	}
}
