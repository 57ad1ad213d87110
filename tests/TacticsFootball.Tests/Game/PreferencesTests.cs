/*
 * Writes each static preference, reads it back through the same property along with the values
 * derived from it, and checks how nickname saving trims, length-checks and keeps input.
 */
using System;
using System.IO;
using TacticsFootball.Core;
using TacticsFootball.Game;
using Xunit;

namespace TacticsFootball.Tests.Game
{
    /// <summary>
    /// Preferences and the profile rules, through the stand-in's file-backed PlayerPrefs in a
    /// temporary folder.
    /// </summary>
    public sealed class PreferencesTests
    {
        [Fact]
        public void SavedPreferencesReadBack()
        {
            AudioPreferences.MusicLevel = 4;
            AudioPreferences.CommentaryEnabled = false;
            HapticPreferences.StrengthLevel = 3;
            HapticPreferences.Enabled = false;
            DifficultyPreferences.Level = AiDifficulty.Easy;
            TeamPreferences.FavouriteTeam = NationalTeam.Poland;

            Assert.Equal(4, AudioPreferences.MusicLevel);
            // MusicLevel 4 reads back as a 0.4 multiplier, compared to three decimal places.
            Assert.Equal(0.4f, AudioPreferences.MusicMultiplier, 3);
            Assert.False(AudioPreferences.CommentaryEnabled);
            Assert.Equal(3, HapticPreferences.StrengthLevel);
            // The multiplier is 0 despite strength 3, because Enabled was set to false above.
            Assert.Equal(0f, HapticPreferences.Multiplier);
            Assert.Equal(AiDifficulty.Easy, DifficultyPreferences.Level);
            Assert.Equal(NationalTeam.Poland, TeamPreferences.FavouriteTeam);

            // Assigning null clears the favourite team rather than storing a default.
            TeamPreferences.FavouriteTeam = null;
            Assert.Null(TeamPreferences.FavouriteTeam);
        }

        [Fact]
        public void NicknameMustHaveTwoToTwentyCharacters()
        {
            // Surrounding spaces are trimmed before the length check, and the trimmed text is what
            // gets saved.
            Assert.True(PlayerProfile.TrySaveNickname("  Ola  ", out string saved));
            Assert.Equal("Ola", saved);

            // The menu answers this refusal with "Pseudonim musi mieć od 2 do 20 znaków.".
            Assert.False(PlayerProfile.TrySaveNickname("A", out saved));
            // Twenty-one characters is one over the limit.
            Assert.False(PlayerProfile.TrySaveNickname(new string('x', 21), out _));
            // After a refusal, the out value holds the nickname still stored, not the rejected
            // text.
            Assert.Equal("Ola", saved);
            Assert.Equal("Ola", PlayerProfile.Nickname);
        }
    }
}
