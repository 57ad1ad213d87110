using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace TacticsFootball.Game
{
    // One published build as returned by the download index. Fields are serialised with JsonUtility,
    // so they must stay public instance fields with names matching the JSON keys.
    [Serializable]
    public sealed class PublishedBuild
    {
        public string platform = string.Empty;
        public string uuid = string.Empty;
        public string buildTime = string.Empty;
        public string filename = string.Empty;
        public long sizeBytes;
    }

    [Serializable]
    internal sealed class PublishedBuildsResponse
    {
        public PublishedBuild[] builds = Array.Empty<PublishedBuild>();
    }

    // Asks the download server whether a game build other than the running one is published and, if so,
    // reports it so the player can download it.
    public static class UpdateChecker
    {
        // While the game runs in the Unity editor, never ask the build index: in development the
        // "newest" published build is usually just whatever was built last, and offering to download
        // it would replace the editor session mid-use. Players only ever face this in a real build.
        public static IEnumerator Check(Action<PublishedBuild, bool> updateAvailable)
        {
            // Returning before any request means the callback is never invoked in the editor, so
            // callers must not wait on it to continue.
            if (Application.isEditor) { yield break; }

            using var request = UnityWebRequest.Get("https://downloads.example/tf-lobby/v1/downloads");
            // UnityWebRequest.timeout is in seconds. A slow server ends the check silently rather
            // than holding the coroutine.
            request.timeout = 8;
            yield return request.SendWebRequest();

            // Network and HTTP failures are not reported. The player simply sees no update.
            if (request.result != UnityWebRequest.Result.Success) { yield break; }

            PublishedBuildsResponse response;
            try
            {
                response = JsonUtility.FromJson<PublishedBuildsResponse>(request.downloadHandler.text);
            }
            catch (Exception)
            {
                yield break;
            }

            // JsonUtility can yield a response whose array is null, and an empty body can give a
            // null object, so both count as nothing published.
            if (response?.builds == null)
            {
                yield break;
            }

            var platform = CurrentPlatform();
            PublishedBuild offered = null;   // the build for our own platform, if one is published
            PublishedBuild newest = null;    // otherwise the first usable build listed

            foreach (var build in response.builds)
            {
                // Entries without a uuid are skipped here, so neither the fallback nor the
                // platform match can be a build that DiffersFromRunning would reject.
                if (build == null || string.IsNullOrWhiteSpace(build.uuid))
                {
                    continue;
                }
                if (newest == null)
                {
                    newest = build;
                }
                // On platforms CurrentPlatform does not map (null), nothing ever matches, so only
                // the fallback build can be reported.
                if (platform != null && string.Equals(build.platform, platform, StringComparison.OrdinalIgnoreCase))
                {
                    offered = build;
                    // The first matching entry wins. Later duplicates for the same platform are
                    // ignored.
                    break;
                }
            }

            var pick = offered ?? newest;
            if (pick == null || !DiffersFromRunning(pick))
            {
                yield break; // the running build is the current one (or there is nothing to offer)
            }

            // Only a build for our own platform that names a file to fetch is reported as downloadable.
            var downloadable = offered != null && !string.IsNullOrWhiteSpace(offered.filename);
            // The pick may be a build for another platform. It is then reported with downloadable
            // false, as something newer exists but this player cannot fetch it.
            updateAvailable?.Invoke(pick, downloadable);
        }

        // A build is only an update when it carries a uuid different from the one this game reports.
        // A build that records no uuid gives no way to compare, so it is not offered - the player is
        // left on the build they have rather than being offered a guess.
        private static bool DiffersFromRunning(PublishedBuild build)
        {
            return !string.IsNullOrWhiteSpace(build.uuid)
                && !string.Equals(build.uuid.Trim(), BuildIdentity.Uuid, StringComparison.Ordinal);
        }

        // The platform families that ship downloadable builds. Anything else has no platform of its own
        // in the index.
        private static string CurrentPlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                    return "windows";
                case RuntimePlatform.OSXPlayer:
                    return "macos";
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                default:
                    return null;
            }
        }

        // The size as shown to the player: whole kilobytes below one megabyte, megabytes with at most
        // one decimal above, or empty when the size is unknown.
        public static string FormatSize(long bytes)
        {
            // The KB branch rounds rather than truncates, so 500 bytes shows "0 KB" and 1536 bytes
            // "2 KB". 1572864 bytes shows "1.5 MB" and 2097152 shows "2 MB".
            return bytes <= 0 ? "" : bytes < 1024 * 1024 ? string.Format("{0:0} KB", bytes / 1024f) : string.Format("{0:0.#} MB", bytes / (1024f * 1024f));
        }

        // The local display time of a build stamp ("2026-05-21T22:35:09.879Z"), or empty when there is
        // none. Shown beside the version so two builds of the same number can be told apart by when they
        // were made.
        public static string FormatPublished(string buildTime)
        {
            // A stamp that fails to parse gives an empty string, the same as a missing one.
            return BuildIdentity.TryParseTimestamp(buildTime, out var utc) ? utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm") : "";
        }
    }
}
