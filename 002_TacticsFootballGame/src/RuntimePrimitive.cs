/*
 * Creates bare render-only objects from Unity's built-in primitive meshes. Each mesh is fetched
 * once from a temporary primitive and cached per PrimitiveType in a static dictionary shared by
 * all callers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TacticsFootball.Game
{
    internal static class RuntimePrimitive
    {
        private static readonly Dictionary<PrimitiveType, Mesh> Meshes =
            new Dictionary<PrimitiveType, Mesh>();

        public static GameObject CreateVisual(PrimitiveType type)
        {
            var mesh = MeshFor(type);
            var g = new GameObject(type.ToString());
            // The cached mesh is assigned as a shared mesh, so every visual of one type uses the
            // same Mesh; no collider or material is added here.
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>();
            return g;
        }

        private static Mesh MeshFor(PrimitiveType type)
        {
            // A cached Mesh that Unity has destroyed compares equal to null, so in that case it is
            // fetched again.
            if (Meshes.TryGetValue(type, out var mesh) && mesh != null)
            {
                return mesh;
            }

            // Unity only exposes primitive shapes via temporary hidden objects.
            var temp = GameObject.CreatePrimitive(type);
            temp.SetActive(false);
            var filter = temp.GetComponent<MeshFilter>();
            mesh = filter.sharedMesh;
            Meshes[type] = mesh;

            // Destroy is deferred and only allowed in play mode, so in edit mode the temporary
            // object is removed with DestroyImmediate.
            if (Application.isPlaying)
            {
                Object.Destroy(temp);
            }
            else
            {
                Object.DestroyImmediate(temp);
            }
            return mesh;
        }
    }
}
