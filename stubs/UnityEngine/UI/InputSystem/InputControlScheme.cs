// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>A named control scheme: the binding group that marks its bindings and the devices it needs or can use.</summary>
    public struct InputControlScheme
    {
        public InputControlScheme(string name, string bindingGroup, DeviceRequirement[] deviceRequirements)
        {
            this.name = name;
            this.bindingGroup = bindingGroup;
            this.deviceRequirements = new ReadOnlyArray<DeviceRequirement>(deviceRequirements);
        }

        public string name { get; }

        public string bindingGroup { get; }

        public ReadOnlyArray<DeviceRequirement> deviceRequirements { get; }

        public struct DeviceRequirement
        {
            public string controlPath { get; set; }

            public bool isOptional { get; set; }
        }
    }
}
