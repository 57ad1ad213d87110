/*
 * Keeps a serialized crowd catalog assigned through Configure; Install forwards to that catalog's
 * Install and does nothing when none is set.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Persistent entry point for baked crowd geometry.
    /// </summary>
    public sealed class PreparedCrowdBake : MonoBehaviour
    {
        public const string ResourcePath = "Generated/PreparedCrowd";

        [SerializeField] private CrowdLodBakeCatalog _catalog;

        public void Configure(CrowdLodBakeCatalog catalog) { _catalog = catalog; }

        public void Install()
        {
            _catalog?.Install();
        }
    }
}
