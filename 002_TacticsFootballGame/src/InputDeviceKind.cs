/*
 * Two input device kinds, pointer or gamepad; Pointer comes first and is the default value.
 */
namespace TacticsFootball.Game
{
    public enum InputDeviceKind
    {
        Pointer,
        Gamepad
    }
}
