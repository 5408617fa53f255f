// Stand-in for the Unity engine: SystemInfo (a device id stable on this machine, unless EngineHost.DeviceId is set).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => EngineHost.DeviceId ?? Convert.ToHexStringLower(
			SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName)));
	}
}
