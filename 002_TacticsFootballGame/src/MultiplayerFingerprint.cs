using System;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// A random id made once per installation and kept in PlayerPrefs; the relay knows a player's
    /// seat by it, so a client that rejoins or reconnects gets its own seat back.
    /// </summary>
    public static class MultiplayerFingerprint
    {
        private const string InstallationKey = "TacticsFootball.Multiplayer.Installation";

        /// <summary>
        /// The same value on every call and every run; the first call creates and saves it.
        /// </summary>
        public static string Installation()
        {
            string stored = PlayerPrefs.GetString(InstallationKey, "");
            if (!string.IsNullOrWhiteSpace(stored)) return stored;
            // 32 hex digits without dashes, e.g. "3f2a…"; nothing in it names the player or device.
            string created = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(InstallationKey, created);
            PlayerPrefs.Save();
            return created;
        }
    }
}
