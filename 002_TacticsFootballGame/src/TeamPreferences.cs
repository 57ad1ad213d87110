using System;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The favourite nation, or none, kept in PlayerPrefs by name; it becomes the player's default
    /// team in the menu.
    /// </summary>
    public static class TeamPreferences
    {
        private const string FavouriteTeamKey = "TacticsFootball.Team.Favourite";

        /// <summary>Null when none is chosen or the stored name is no longer a nation.</summary>
        public static NationalTeam? FavouriteTeam
        {
            get => Enum.TryParse(PlayerPrefs.GetString(FavouriteTeamKey, ""), out NationalTeam team)
                   && Enum.IsDefined(typeof(NationalTeam), team)
                ? team
                : (NationalTeam?)null;
            set
            {
                PlayerPrefs.SetString(FavouriteTeamKey, value.HasValue ? value.Value.ToString() : "");
                PlayerPrefs.Save();
            }
        }
    }
}
