/*
 * Stamps a baked stadium with the format number and board size it was built for. IsCompatible
 * accepts it only for a non-null config of the same width and height, and only while the stored
 * format equals CurrentFormat, 2.
 */
using TacticsFootball.Core;
using UnityEngine;
namespace TacticsFootball.Game
{
    public sealed class PreparedStadiumBake : MonoBehaviour
    {
        public const string ResourcePath = "Generated/PreparedStadium";
        public const int CurrentFormat = 2;
        public bool IsCompatible(BoardConfig config) => config != null && _format == CurrentFormat && _boardWidth == config.Width && _boardHeight == config.Height;
        public void Configure(BoardConfig config)
        {
            _format = CurrentFormat;
            _boardWidth = config.Width;
            _boardHeight = config.Height;
        }
        [SerializeField] private int _format = CurrentFormat;
        [SerializeField] private int _boardWidth = 18;
        [SerializeField] private int _boardHeight = 12;
    }
}
