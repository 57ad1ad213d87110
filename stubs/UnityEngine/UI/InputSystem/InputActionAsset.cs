// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>Action maps and control schemes kept together as one asset.</summary>
    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        private readonly List<InputControlScheme> m_Schemes = new List<InputControlScheme>();

        /// <summary>
        /// A null or empty name is accepted here, unlike Unity, which throws ArgumentNullException
        /// for it.
        /// </summary>
        public InputActionMap AddActionMap(string name)
        {
            if (FindActionMap(name) != null)
            {
                throw new InvalidOperationException("An action map called '" + name + "' already exists in the asset");
            }
            InputActionMap map = new InputActionMap(name);
            m_Maps.Add(map);
            return map;
        }

        /// <summary>Adds a scheme whose binding group is its name; the returned syntax lists its devices.</summary>
        public ControlSchemeSyntax AddControlScheme(string name)
        {
            m_Schemes.Add(new InputControlScheme(name, name, new InputControlScheme.DeviceRequirement[0]));
            return new ControlSchemeSyntax(this, m_Schemes.Count - 1);
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only map names are compared here, so an ID string finds nothing, while Unity's asset
            // also matches a map by its ID.
            InputActionMap found = m_Maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
            {
                throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + name + "'");
            }
            return found;
        }

        public void Enable()
        {
            m_Maps.ForEach(m => m.Enable());
        }

        public void Disable()
        {
            m_Maps.ForEach(m => m.Disable());
        }

        private void AddDevice(int schemeIndex, string controlPath, bool optional)
        {
            InputControlScheme scheme = m_Schemes[schemeIndex];
            List<InputControlScheme.DeviceRequirement> devices = new List<InputControlScheme.DeviceRequirement>(scheme.deviceRequirements);
            devices.Add(new InputControlScheme.DeviceRequirement { controlPath = controlPath, isOptional = optional });
            m_Schemes[schemeIndex] = new InputControlScheme(scheme.name, scheme.bindingGroup, devices.ToArray());
        }

        /// <summary>Lists the devices of the scheme just added.</summary>
        public struct ControlSchemeSyntax
        {
            private readonly InputActionAsset m_Asset;
            private readonly int m_Index;

            internal ControlSchemeSyntax(InputActionAsset asset, int index)
            {
                m_Asset = asset;
                m_Index = index;
            }

            public ControlSchemeSyntax WithRequiredDevice<TDevice>() where TDevice : InputDevice
            {
                m_Asset.AddDevice(m_Index, "<" + typeof(TDevice).Name + ">", false);
                return this;
            }

            public ControlSchemeSyntax WithOptionalDevice<TDevice>() where TDevice : InputDevice
            {
                m_Asset.AddDevice(m_Index, "<" + typeof(TDevice).Name + ">", true);
                return this;
            }
        }
    }
}
