// Stand-in for Unity UI Extensions' [ReadOnly] (written in full as UnityEngine.UI.Extensions.ReadOnly): an inspector hint.
using System;

namespace UnityEngine.UI.Extensions
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
