// Stand-in for the engine's serializer, as far as components see it: which fields are serialized, the
// values a fresh component gets for null serialized fields, and the copy that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute { }

    internal static class Serializer
    {
        private const int MaxDepth = 7;
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var cached))
                {
                    return cached;
                }
                var fields = new List<FieldInfo>();
                // The stand-ins' own types (engine, UI, audio) serialize only the fields they mark [SerializeField].
                // Auto-properties marked [field: SerializeField] keep their backing field.
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool standIn = t.Assembly == typeof(Serializer).Assembly;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized)
                        {
                            continue;
                        }
                        if ((f.IsPublic && !standIn) || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)))
                        {
                            fields.Add(f);
                        }
                    }
                }
                var result = fields.ToArray();
                FieldCache[type] = result;
                return result;
            }
        }

        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                   && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false)
                   && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>Gives null serialized strings, lists, arrays and [Serializable] class fields a value, as Unity's serializer does.</summary>
        internal static void FillNullSerializedFields(object target, int depth = 0)
        {
            if (target == null || depth > MaxDepth)
            {
                return;
            }
            foreach (var f in SerializedFields(target.GetType()))
            {
                var type = f.FieldType;
                var value = f.GetValue(target);
                if (value != null)
                {
                    if (IsSerializableClass(type) && !IsList(type))
                    {
                        FillNullSerializedFields(value, depth + 1);
                    }
                    continue;
                }
                if (type == typeof(string))
                {
                    f.SetValue(target, string.Empty);
                }
                else if (type.IsArray && type.GetArrayRank() == 1)
                {
                    f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (IsList(type))
                {
                    f.SetValue(target, Activator.CreateInstance(type));
                }
                else if (IsSerializableClass(type))
                {
                    var instance = Activator.CreateInstance(type, true);
                    FillNullSerializedFields(instance, depth + 1);
                    f.SetValue(target, instance);
                }
            }
        }

        /// <summary>Copies the serialized fields of one object onto another, remapping references to copied objects.</summary>
        internal static void CopySerializedFields(object source, object target, IDictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth));
            }
        }

        private static object CopyValue(object value, Type declaredType, IDictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map != null && map.TryGetValue(o, out var mapped) ? mapped : o;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType || depth > MaxDepth)
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), type.GetElementType(), map, depth + 1), i);
                }
                return copy;
            }
            if (IsList(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    list.Add(CopyValue(item, type.GetGenericArguments()[0], map, depth + 1));
                }
                return list;
            }
            // Dictionaries are copied entry by entry here. Unity does not serialize dictionaries,
            // so an object made by Instantiate keeps only what its own field initializer put in
            // such a field.
            if (value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary)
                {
                    copy[CopyValue(entry.Key, typeof(object), map, depth + 1)] = CopyValue(entry.Value, typeof(object), map, depth + 1);
                }
                return copy;
            }
            if (IsSerializableClass(type))
            {
                var copy = Activator.CreateInstance(type, true);
                CopySerializedFields(value, copy, map, depth + 1);
                return copy;
            }
            // A field whose value's class is not serializable here, such as a delegate or a class
            // without [Serializable], is set to null in the clone. In Unity such a field is not
            // serialized, so the clone keeps whatever its own field initializer gave it.
            return null;
        }

        internal static object CopyPlain(object value)
        {
            var copy = Activator.CreateInstance(value.GetType(), true);
            CopySerializedFields(value, copy, null);
            return copy;
        }
    }

    internal static class Cloner
    {
        internal static object CopyPlain(Object original) => Serializer.CopyPlain(original);

        internal static GameObject CloneHierarchy(GameObject source, Transform parent, bool worldSpace, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var root = CreateCopies(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                if (from is Transform)
                {
                    continue;
                }
                Serializer.CopySerializedFields(from, to, map);
                Serializer.FillNullSerializedFields(to);
            }
            // The worldSpace flag changes nothing here. SetParentInternal leaves the local values
            // alone, so the clone always takes the source's local position, rotation and scale
            // under the new parent, or as world values when parent is null. In Unity, Instantiate
            // with no parent, or with instantiateInWorldSpace true, puts the clone at the
            // original's world position and rotation.
            if (parent != null)
            {
                var localPosition = root.transform.localPosition;
                var localRotation = root.transform.localRotation;
                var localScale = root.transform.localScale;
                root.transform.SetParentInternal(parent);
                if (!worldSpace)
                {
                    root.transform.localPosition = localPosition;
                    root.transform.localRotation = localRotation;
                    root.transform.localScale = localScale;
                }
            }
            root.SetActiveSilently(source.activeSelf);
            if (root.activeInHierarchy)
            {
                root.ActivateHierarchy();
            }
            return root;
        }

        private static GameObject CreateCopies(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name);
            copy.SetActiveSilently(false);
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (source.transform is RectTransform sourceRect)
            {
                copy.ReplaceTransform(new RectTransform());
                var rect = (RectTransform)copy.transform;
                rect.anchoredPosition = sourceRect.anchoredPosition;
                rect.sizeDelta = sourceRect.sizeDelta;
                rect.pivot = sourceRect.pivot;
                rect.anchorMin = sourceRect.anchorMin;
                rect.anchorMax = sourceRect.anchorMax;
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            pairs.Add((source.transform, copy.transform));
            foreach (var component in source.Components.Where(c => !(c is Transform) && !c.Destroyed))
            {
                var clone = copy.AddComponentSilently(component.GetType());
                if (component is Behaviour b)
                {
                    ((Behaviour)clone).SetEnabledSilently(b.enabled);
                }
                map[component] = clone;
                pairs.Add((component, clone));
            }
            foreach (var child in source.transform.Children.ToList())
            {
                var childCopy = CreateCopies(child.gameObject, map, pairs);
                childCopy.transform.SetParentInternal(copy.transform);
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
                childCopy.transform.localScale = child.localScale;
                childCopy.SetActiveSilently(child.gameObject.activeSelf);
            }
            return copy;
        }
    }
}
