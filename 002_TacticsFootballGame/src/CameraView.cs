/*
 * Enumerates three camera views; Isometric comes first and is the default value.
 */
namespace TacticsFootball.Game
{
    public enum CameraView
    {
        Isometric,
        TopDown,
        ThirdPerson
    }
}
