// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate: copies a GameObject with its whole hierarchy and components. The game's scripts get
    /// their serialized fields copied (public or [SerializeField]); engine components get all their state.
    /// Plain data (lists, arrays, [Serializable] classes) is copied, references to objects inside the
    /// copied hierarchy point at their copies, other object references are kept.
    /// </summary>
    internal static class ObjectCloner
    {
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Component sourceComponent = original as Component;
            GameObject sourceObject = sourceComponent != null ? sourceComponent.m_GameObject : original as GameObject;
            if (sourceObject == null)
            {
                return CloneAsset(original);
            }

            Dictionary<object, object> map = new Dictionary<object, object>();
            List<KeyValuePair<GameObject, GameObject>> objects = new List<KeyValuePair<GameObject, GameObject>>();
            GameObject root = CloneStructure(sourceObject, null, map, objects);
            root.name = sourceObject.name + "(Clone)";
            foreach (KeyValuePair<GameObject, GameObject> pair in objects)
            {
                for (int i = 0; i < pair.Key.m_Components.Count; i++)
                {
                    CopyFields(pair.Key.m_Components[i], pair.Value.m_Components[i], map);
                }
                if (pair.Value != root)
                {
                    pair.Value.m_ActiveSelf = pair.Key.m_ActiveSelf;
                }
            }

            Transform source = sourceObject.m_Transform;
            Transform clone = root.m_Transform;
            if (placed)
            {
                clone.SetParent(parent, false);
                clone.position = position;
                clone.rotation = rotation;
            }
            else if (parent == null || worldPositionStays)
            {
                clone.m_LocalPosition = source.position;
                clone.m_LocalRotation = source.rotation;
                clone.m_LocalScale = parent == null ? source.m_LocalScale : source.lossyScale;
                clone.SetParent(parent, true);
            }
            else
            {
                clone.SetParent(parent, false);
            }
            root.SetActive(sourceObject.m_ActiveSelf);
            return sourceComponent != null ? (Object)map[sourceComponent] : root;
        }

        /// <summary>Creates the copied GameObjects and empty components, inactive, and records original → copy.</summary>
        private static GameObject CloneStructure(GameObject source, Transform parent, Dictionary<object, object> map,
            List<KeyValuePair<GameObject, GameObject>> objects)
        {
            GameObject copy = new GameObject(source.name, source.m_Transform.GetType());
            copy.m_ActiveSelf = false;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            objects.Add(new KeyValuePair<GameObject, GameObject>(source, copy));

            Transform from = source.m_Transform;
            Transform to = copy.m_Transform;
            to.m_LocalPosition = from.m_LocalPosition;
            to.m_LocalRotation = from.m_LocalRotation;
            to.m_LocalScale = from.m_LocalScale;
            map[from] = to;
            if (parent != null)
            {
                ObjectLifecycle.s_SceneRoots.Remove(to);
                to.m_Parent = parent;
                parent.m_Children.Add(to);
            }
            foreach (Component component in source.m_Components)
            {
                if (component is Transform)
                {
                    continue;
                }
                Component added = ObjectLifecycle.CreateComponentInstance(component.GetType());
                ObjectLifecycle.Attach(copy, added);
                map[component] = added;
            }
            foreach (Transform child in from.m_Children)
            {
                CloneStructure(child.m_GameObject, to, map, objects);
            }
            return copy;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy = (Object)CreateInstance(original.GetType());
            Dictionary<object, object> map = new Dictionary<object, object>();
            map[original] = copy;
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            ScriptableObject so = copy as ScriptableObject;
            if (so != null)
            {
                ObjectLifecycle.RegisterScriptableObject(so);
            }
            return copy;
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            Behaviour sourceBehaviour = source as Behaviour;
            if (sourceBehaviour != null)
            {
                ((Behaviour)target).m_Enabled = sourceBehaviour.m_Enabled;
            }
            foreach (FieldInfo field in FieldsToCopy(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map));
            }
        }

        /// <summary>The fields Instantiate copies for a type, from the base class down, cached.</summary>
        private static FieldInfo[] FieldsToCopy(Type type)
        {
            FieldInfo[] fields;
            if (s_FieldCache.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == s_EngineAssembly;
                List<FieldInfo> declared = new List<FieldInfo>();
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (engine || JsonUtility.IsSerializedField(field) || t.IsValueType)
                    {
                        declared.Add(field);
                    }
                }
                list.InsertRange(0, declared);
            }
            fields = list.ToArray();
            s_FieldCache[type] = fields;
            return fields;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Delegate)
            {
                return value is Delegate ? null : value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            Object engineObject = value as Object;
            if (engineObject != null)
            {
                object mapped;
                return map.TryGetValue(engineObject, out mapped) ? mapped : value;
            }
            if (type.IsValueType)
            {
                return type.Assembly == s_EngineAssembly ? value : CopyComposite(value, type, map);
            }
            object existing;
            if (map.TryGetValue(value, out existing))
            {
                return existing;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in list)
                {
                    if (!(item is Delegate))
                    {
                        copy.Add(CopyValue(item, map));
                    }
                }
                return copy;
            }
            // Dictionary contents are copied here: the values are copied and the keys are kept as
            // they are. Unity's serializer does not serialize dictionaries, so in Unity a
            // dictionary field on a copied script holds whatever the script's constructor and
            // field initializers put there.
            if (value is IDictionary dictionary && type.IsGenericType)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[entry.Key] = CopyValue(entry.Value, map);
                }
                return copy;
            }
            if (type.Assembly == s_EngineAssembly || type.IsDefined(typeof(SerializableAttribute), false))
            {
                return CopyComposite(value, type, map);
            }
            return value;
        }

        private static object CopyComposite(object value, Type type, Dictionary<object, object> map)
        {
            object copy = CreateInstance(type);
            if (!type.IsValueType)
            {
                // The map is filled before the fields are copied, so two fields that share one
                // [Serializable] object share one copy in the clone, and cycles are kept. Unity
                // copies such classes by value for each field (without SerializeReference), so in
                // Unity a shared instance becomes separate copies.
                map[value] = copy;
            }
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
