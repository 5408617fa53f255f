// Stand-in for the Unity engine: Social and UnityEngine.SocialPlatforms (the platform is whatever sets Social.Active;
// before that, a local one whose user is not signed in and whose scores are not reported).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform sActive;

		public static ISocialPlatform Active { get => sActive ??= new Local(); set => sActive = value; }
		public static ILocalUser localUser => Active.localUser;
		public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);

		class Local : ISocialPlatform, ILocalUser
		{
			public ILocalUser localUser => this;
			public bool authenticated => false;
			public string userName => "";
			public void Authenticate(Action<bool> callback) => callback(false);
			public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
		}
	}
}
