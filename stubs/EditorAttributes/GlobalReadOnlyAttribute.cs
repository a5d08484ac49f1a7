// The bare [ReadOnly] of files that import two libraries declaring one (EditorAttributes with Mirror or with
// UnityEngine.UI.Extensions), and of files that import only Mirror (whose stand-in declares none).
// C# finds a type of the global namespace before the types that using-directives import, so this one attribute
// resolves [ReadOnly] in all those files unchanged. Like the libraries' ones, it is an inspector hint only.
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ReadOnlyAttribute : Attribute
{
}
