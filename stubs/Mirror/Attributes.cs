// Stand-in for Mirror's attributes. They carry no behaviour here: a [Command], [TargetRpc] or [Server] method is a
// plain call; a [SyncVar] hook is run by NetworkServer's per-frame check; the weaver step reads [Command].
using System;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute
    {
        /// <summary>Name of a method (old, new) run when a client sees the field's value change.</summary>
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TargetRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerAttribute : Attribute { }
}
