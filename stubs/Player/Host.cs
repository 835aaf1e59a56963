// Stand-in for the Unity player: what the player sets before the first scene loads.
using System.IO;
using UnityEngine;

namespace Player
{
    public static class Host
    {
        public const string Identifier = "com.example.zhouyou";

        /// <summary>
        /// Sets the paths, version and identifier, and points the resource addresses at serverUrl
        /// (e.g. "http://127.0.0.1:8000/"), so no run reaches the addresses in AppConst.
        /// </summary>
        public static void Setup(string streamingAssets, string persistentData, string serverUrl)
        {
            streamingAssets = Path.TrimEndingDirectorySeparator(Path.GetFullPath(streamingAssets));
            persistentData = Path.TrimEndingDirectorySeparator(Path.GetFullPath(persistentData));
            Directory.CreateDirectory(persistentData);
            Application.dataPath = Path.GetDirectoryName(streamingAssets);
            Application.streamingAssetsPath = streamingAssets;
            Application.persistentDataPath = persistentData;
            Application.version = LuaFramework.AppConst.GameVersionCode;
            Application.identifier = Identifier;
            string url = serverUrl.TrimEnd('/') + "/{0}/{1}/";
            PlayerPrefs.SetString("ChangeWebUrl", url);
            PlayerPrefs.SetString("ChangeIpUrl", url);
            PlayerPrefs.Save();
        }
    }
}
