using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The player's name shown to online opponents and the room name offered when hosting, kept in
    /// PlayerPrefs. Both are trimmed on save and must be 2 to 20 (nickname) or 2 to 28 (room)
    /// characters long; a stored value outside the rule reads as the default.
    /// </summary>
    public static class PlayerProfile
    {
        private const string NicknameKey = "TacticsFootball.Profile.Nickname";
        private const string DefaultRoomNameKey = "TacticsFootball.Profile.DefaultRoomName";
        private const int MinimumLength = 2;
        private const int MaximumNicknameLength = 20;
        private const int MaximumRoomNameLength = 28;
        private const string DefaultNickname = "Gracz";

        public static string Nickname
        {
            get
            {
                string stored = PlayerPrefs.GetString(NicknameKey, "");
                return Fits(stored, MaximumNicknameLength) ? stored : DefaultNickname;
            }
        }

        /// <summary>
        /// Until one is saved, the room is named after the player; with the longest nickname this
        /// is 26 characters, inside the 28 allowed.
        /// </summary>
        public static string DefaultRoomName
        {
            get
            {
                string stored = PlayerPrefs.GetString(DefaultRoomNameKey, "");
                return Fits(stored, MaximumRoomNameLength) ? stored : "Pokój " + Nickname;
            }
        }

        /// <summary>
        /// Saves the trimmed nickname when it is 2 to 20 characters long. saved is the value now
        /// in effect: the new one, or the unchanged old one after a refusal.
        /// </summary>
        public static bool TrySaveNickname(string value, out string saved)
        {
            if (TrySave(NicknameKey, value, MaximumNicknameLength, out saved)) return true;
            saved = Nickname;
            return false;
        }

        /// <summary>
        /// Saves the trimmed room name when it is 2 to 28 characters long; saved as for the
        /// nickname.
        /// </summary>
        public static bool TrySaveDefaultRoomName(string value, out string saved)
        {
            if (TrySave(DefaultRoomNameKey, value, MaximumRoomNameLength, out saved)) return true;
            saved = DefaultRoomName;
            return false;
        }

        private static bool TrySave(string key, string value, int maximumLength, out string saved)
        {
            saved = (value ?? "").Trim();
            if (!Fits(saved, maximumLength)) return false;
            PlayerPrefs.SetString(key, saved);
            PlayerPrefs.Save();
            return true;
        }

        private static bool Fits(string value, int maximumLength)
        {
            return value.Length >= MinimumLength && value.Length <= maximumLength;
        }
    }
}
