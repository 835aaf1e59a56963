/*
 * Watches a location under Util.DataPath for changes to files matching "*.unity3d" and logs each
 * change, creation or deletion as an error together with the game manager's Progress value. Start
 * opens the watcher only if none is open and the path exists; Stop turns events off, disposes the
 * watcher and clears it, so Start can then open a new one. Only the top level of the path is
 * watched. FileSystemWatcher raises these events on a worker thread rather than Unity's main
 * thread.
 */
using System.IO;
using UnityEngine;

namespace LuaFramework
{
    public class AssetBundleWatcher
    {
        private FileSystemWatcher fileWatcher;
        private string watchPath;

        private bool watchState;

        public AssetBundleWatcher(string path)
        {
            // Joined by plain concatenation, with no separator added between the two parts.
            watchPath = Util.DataPath + path;
        }

        public void Start()
        {
            // A second Start while a watcher is open does nothing.
            if (fileWatcher != null || watchState)
            {
                return;
            }

            // A missing path is skipped silently, leaving watchState false.
            if (!File.Exists(watchPath) && !Directory.Exists(watchPath))
            {
                return;
            }

            try
            {
                fileWatcher = new FileSystemWatcher(watchPath, "*.unity3d");
                fileWatcher.IncludeSubdirectories = false;
                fileWatcher.Changed += new FileSystemEventHandler((object sender, FileSystemEventArgs e) =>
                {
                    Debug.LogError("file Changed:" + e.Name + " Progress: " + LuaHelper.GetGameManager().Progress);
                });

                fileWatcher.Created += new FileSystemEventHandler((object sender, FileSystemEventArgs e) =>
                {
                    Debug.LogError("file Created:" + e.Name + " Progress: " + LuaHelper.GetGameManager().Progress);
                });

                fileWatcher.Deleted += new FileSystemEventHandler((object sender, FileSystemEventArgs e) =>
                {
                    Debug.LogError("file Deleted:" + e.Name + " Progress: " + LuaHelper.GetGameManager().Progress);
                });

                fileWatcher.EnableRaisingEvents = true;
                // Set only after every handler is attached and events are on, so an exception
                // above leaves the watcher unmarked.
                watchState = true;
            }
            catch (System.Exception e)
            {
                Debug.LogError("open fileWatcher faild: " + e);
            }
        }

        public void Stop()
        {
            if (fileWatcher == null)
            {
                return;
            }
            watchState = false;
            // Events are turned off before Dispose so no handler runs while the watcher is being
            // torn down.
            fileWatcher.EnableRaisingEvents = false;
            fileWatcher.Dispose();
            // Cleared so that a later Start opens a new watcher.
            fileWatcher = null;
        }
    }
}
