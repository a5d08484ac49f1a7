// Stand-in for EditorAttributes' [ReadOnly]: an inspector hint with no effect at run time.
using System;

namespace EditorAttributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
