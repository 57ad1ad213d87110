// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Changes the geometry of the Graphic on the same object; enabling or disabling it rebuilds that geometry.</summary>
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic
        {
            get { return GetComponent<Graphic>(); }
        }

        public abstract void ModifyMesh(VertexHelper vh);

        protected override void OnEnable()
        {
            base.OnEnable();
            MarkGraphicDirty();
        }

        protected override void OnDisable()
        {
            MarkGraphicDirty();
            base.OnDisable();
        }

        protected void MarkGraphicDirty()
        {
            Graphic target = graphic;
            if (target != null)
            {
                target.SetVerticesDirty();
            }
        }
    }
}
