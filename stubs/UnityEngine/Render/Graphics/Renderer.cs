// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Base of the renderers: materials and render settings kept as set. bounds and isVisible are
    /// computed.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private readonly MaterialPropertyBlock m_PropertyBlock = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }

        public bool allowOcclusionWhenDynamic { get; set; } = true;

        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>World-space box around what this renderer draws.</summary>
        public Bounds bounds
        {
            get { return WorldBounds(); }
        }

        /// <summary>True while enabled, active and inside the view of some enabled camera.</summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
                {
                    return false;
                }
                Bounds box = bounds;
                foreach (Camera camera in Camera.Live())
                {
                    if (camera.isActiveAndEnabled && (camera.cullingMask & (1 << gameObject.layer)) != 0
                        && GeometryUtility.TestPlanesAABB(camera.FrustumPlanes(), box))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.m_Properties.CopyFrom(m_PropertyBlock.m_Properties);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_PropertyBlock.Clear();
            }
            else
            {
                m_PropertyBlock.m_Properties.CopyFrom(properties.m_Properties);
            }
        }

        /// <summary>The renderer's own world box; a point at its position unless a kind knows better.</summary>
        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }
    }
}
