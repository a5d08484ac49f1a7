/*
 * Builds GameObject hierarchies in code and fills their Unity-serializable reference fields by
 * reflection. Roots start inactive so their components are not enabled while fields are still
 * empty. Complete walks every MonoBehaviour under a root and leaves fields that are already set
 * alone. Each empty field goes first to Find, which needs exactly one match in the root, or
 * otherwise in the whole scene. If Find has nothing, CreateWidget may add a new child object.
 * Widgets are then completed recursively and kept out of later lookups through the shared Widgets
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Valvator.Example
{
    // Plays the part of Unity's scene and prefab files: builds objects inactive, sets their serialized fields, and
    // fills the references a scene would hold: a component field gets the one matching component of its group (or of
    // the scene), and a UI widget or container field gets a widget object of its own.
    public static class SceneBuilder
    {
        /// <summary>
        /// Every component made by CreateWidget is recorded here, so Candidates skips it and a
        /// widget made for one field is never handed to another.
        /// </summary>
        private static readonly HashSet<Object> Widgets = new HashSet<Object>();

        public static GameObject Node(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            // A parentless node is a root and stays inactive until Scene.Build activates it after
            // completion; a child stays active and follows its parent.
            go.SetActive(parent != null);
            if (parent != null)
            {
                // Passing false keeps the node's local position, rotation and scale instead of
                // preserving its world placement.
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        public static T Add<T>(this GameObject go) where T : Component => go.AddComponent<T>();

        public static T Child<T>(this GameObject parent, string name) where T : Component => Node(name, parent.transform).AddComponent<T>();

        /// <summary>Fills the null serialized fields of every component under the root, as its scene file would.</summary>
        public static void Complete(GameObject root)
        {
            // Inactive components are included because the roots are still inactive at this point;
            // widgets added during the loop are completed by CreateWidget rather than by this
            // list.
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true).ToList())
            {
                Complete(component, root);
            }
        }

        private static void Complete(MonoBehaviour component, GameObject root)
        {
            // Climbs from the concrete type through its base classes, because DeclaredOnly returns
            // each class's own private fields only at its own level; the climb ends at
            // MonoBehaviour or at the first class from Unity's own assembly.
            for (var type = component.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                if (type.Assembly == typeof(Object).Assembly)
                {
                    break;
                }
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly fields are skipped, as are non-public fields without
                    // [SerializeField], so only fields Unity would serialize are filled.
                    if (field.IsInitOnly || (!field.IsPublic && !field.IsDefined(typeof(SerializeField))))
                    {
                        continue;
                    }
                    var current = field.GetValue(component) as Object;
                    // Unity's truthiness treats null and destroyed objects as empty, so an
                    // already-wired field is kept. A field whose value is not a UnityEngine.Object
                    // casts to null and falls through both lookups unchanged.
                    if (current)
                    {
                        continue;
                    }
                    var value = Find(field.FieldType, root) ?? CreateWidget(field.FieldType, field.Name, component, root);
                    if (value != null)
                    {
                        field.SetValue(component, value);
                    }
                }
            }
        }

        private static Object Find(Type type, GameObject root)
        {
            if (type == typeof(GameObject) || !(typeof(Component).IsAssignableFrom(type) || type.IsInterface) || type == typeof(Transform) || type == typeof(RectTransform))
            {
                return null;
            }
            var inRoot = Candidates(type, root.GetComponentsInChildren<Component>(true));
            if (inRoot.Count > 0)
            {
                // Two or more matches in the root make the field ambiguous, so null is returned
                // without searching the scene.
                return inRoot.Count == 1 ? inRoot[0] : null;
            }
            // Only when the root has no match at all is the whole scene, inactive objects
            // included, searched; it too must yield exactly one.
            var inScene = Candidates(type, Object.FindObjectsByType<Component>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            return inScene.Count == 1 ? inScene[0] : null;
        }

        private static List<Component> Candidates(Type type, IEnumerable<Component> components)
        {
            return components.Where(c => type.IsInstanceOfType(c) && !Widgets.Contains(c) && !(c is Transform)).Distinct().ToList();
        }

        private static Object CreateWidget(Type type, string name, MonoBehaviour owner, GameObject root)
        {
            // Only GameObject, Transform, RectTransform, AudioSource and concrete components from
            // UI namespaces get a fresh object; other types leave the field empty.
            bool widget = type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform) || type == typeof(AudioSource)
                          || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && IsWidgetNamespace(type.Namespace));
            if (!widget)
            {
                return null;
            }
            // The node is named after the field and placed under the owner, so it starts active.
            var go = Node(name, owner.transform);
            if (type == typeof(GameObject))
            {
                return go;
            }
            // A Transform cannot be added as a component, so the new node's own transform is used.
            var component = type == typeof(Transform) ? go.transform : go.AddComponent(type);
            Widgets.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                // The widget's own fields are filled against the same root, so nested UI gets
                // completed too.
                Complete(behaviour, root);
            }
            return component;
        }

        private static bool IsWidgetNamespace(string ns)
        {
            // VALVATOR.UI is matched as a prefix, which takes in its sub-namespaces.
            return ns != null && (ns == "UnityEngine.UI" || ns == "TMPro" || ns == "UnityEngine.UI.Extensions" || ns.StartsWith("VALVATOR.UI") || ns == "Template.Scripts.UI");
        }
    }
}
