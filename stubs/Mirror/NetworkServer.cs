// Stand-in for Mirror's NetworkServer and NetworkClient in host mode (server and one local client in one process),
// with the host's start (not Mirror's API: NetworkManager.StartHost's part) and the client-side SyncVar hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        private sealed class Tracked
        {
            internal NetworkBehaviour Behaviour;
            internal SyncVarHook[] Hooks;
            internal object[] Seen;
        }

        private sealed class SyncVarHook
        {
            internal FieldInfo Field;
            internal MethodInfo Hook;
        }

        private static readonly Dictionary<Type, SyncVarHook[]> HookCache = new Dictionary<Type, SyncVarHook[]>();
        private static readonly List<Tracked> Started = new List<Tracked>();

        static NetworkServer()
        {
            Engine.OnReset += Stop;
        }

        public static bool active { get; private set; }

        /// <summary>The connection of the host's local client (connectionId 0); null until the host starts.</summary>
        public static NetworkConnectionToClient localConnection { get; private set; }

        /// <summary>Starts the host: server and local client. Network objects in the scene (active ones) get
        /// OnStartServer, then all of them OnStartClient. Call after building the scene.</summary>
        internal static void StartHost()
        {
            if (active)
            {
                Debug.LogWarning("[NetworkServer] The host is already running.");
                return;
            }
            active = true;
            NetworkClient.active = true;
            localConnection = new NetworkConnectionToClient(0);
            Engine.AfterUpdate += CheckSyncVars;
            StartObjects(UnityEngine.Object.FindObjectsByType<NetworkBehaviour>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
        }

        /// <summary>Spawns an object created after the host started: its network behaviours (children included) get
        /// OnStartServer, then OnStartClient.</summary>
        public static void Spawn(GameObject obj)
        {
            if (!active)
            {
                Debug.LogWarning($"[NetworkServer] Spawn of {obj?.name}: the server is not active.");
                return;
            }
            StartObjects(obj.GetComponentsInChildren<NetworkBehaviour>(true));
        }

        internal static void StartObjects(IEnumerable<NetworkBehaviour> behaviours)
        {
            var fresh = behaviours.Where(b => b && !b.ServerStarted).ToList();
            foreach (var b in fresh)
            {
                b.ServerStarted = true;
                Run(b, b.OnStartServer);
            }
            foreach (var b in fresh.Where(b => b))
            {
                var hooks = HooksOf(b.GetType());
                if (hooks.Length > 0)
                {
                    Started.Add(new Tracked { Behaviour = b, Hooks = hooks, Seen = hooks.Select(h => Snapshot(h.Field.GetValue(b))).ToArray() });
                }
                Run(b, b.OnStartClient);
            }
        }

        private static void Run(NetworkBehaviour behaviour, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e, behaviour);
            }
        }

        // Once per frame, as the local client sees the server's state: a hooked SyncVar whose value differs from the
        // last one seen (Equals; a List or array by its contents) runs its hook with (old, new).
        private static void CheckSyncVars()
        {
            Started.RemoveAll(t => !t.Behaviour);
            foreach (var tracked in Started.ToList())
            {
                for (int i = 0; i < tracked.Hooks.Length && tracked.Behaviour; i++)
                {
                    var hook = tracked.Hooks[i];
                    object current = hook.Field.GetValue(tracked.Behaviour);
                    object old = tracked.Seen[i];
                    if (SameValue(old, current))
                    {
                        continue;
                    }
                    tracked.Seen[i] = Snapshot(current);
                    try
                    {
                        hook.Hook.Invoke(tracked.Behaviour, new[] { old, current });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, tracked.Behaviour);
                    }
                }
            }
        }

        private static bool SameValue(object a, object b)
        {
            if (a is IList la && b is IList lb && !(a is string))
            {
                return la.Count == lb.Count && Enumerable.Range(0, la.Count).All(i => Equals(la[i], lb[i]));
            }
            return Equals(a, b);
        }

        // A List or array is kept as a copy, so that changing its contents in place counts as a change.
        private static object Snapshot(object value) => value switch
        {
            Array array => array.Clone(),
            IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>) => Activator.CreateInstance(value.GetType(), list),
            _ => value
        };

        private static SyncVarHook[] HooksOf(Type type)
        {
            if (HookCache.TryGetValue(type, out var cached))
            {
                return cached;
            }
            var hooks = new List<SyncVarHook>();
            for (var t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    string name = field.GetCustomAttribute<SyncVarAttribute>()?.hook;
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    var method = FindHook(type, name, field.FieldType);
                    if (method == null)
                    {
                        Debug.LogError($"[NetworkServer] {type.Name}.{field.Name}: no hook {name}({field.FieldType.Name} old, {field.FieldType.Name} new).");
                        continue;
                    }
                    hooks.Add(new SyncVarHook { Field = field, Hook = method });
                }
            }
            var result = hooks.ToArray();
            HookCache[type] = result;
            return result;
        }

        private static MethodInfo FindHook(Type type, string name, Type valueType)
        {
            for (var t = type; t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                var method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { valueType, valueType }));
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        private static void Stop()
        {
            Engine.AfterUpdate -= CheckSyncVars;
            Started.Clear();
            active = false;
            NetworkClient.active = false;
            localConnection = null;
        }
    }

    public static class NetworkClient
    {
        /// <summary>True while the host's local client runs (from NetworkServer.StartHost until Engine.Reset).</summary>
        public static bool active { get; internal set; }
    }
}
