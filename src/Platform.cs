/// <summary>
/// Maps the running Unity platform to a short name string, checked in a fixed order.
/// </summary>
public static class Platform {

    private static bool init = false;
    private static string platformString = string.Empty;
    
    public static string GetString()
    {
        if (!init)
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
            {
                platformString = "android";
            }
            else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor)
            {
                platformString = "win32";
            }
            else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WP8Player)
            {
                platformString = "wp8";
            }
            else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                platformString = "ios";
            }
            else if (UnityEngine.Application.isWebPlayer)
            {
                platformString = "web";
            }
        }
        // Platforms matching no branch, such as the macOS editor, get an empty string.
        return platformString;
    }
}
