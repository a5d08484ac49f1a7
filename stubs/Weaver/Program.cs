// Stand-in for Mirror's weaver (post-compile step), its one part the game needs: a [Command] whose last parameter
// is a NetworkConnectionToClient (its sender) gets, when called with null there, the host's local connection.
// Usage: Weaver <game assembly> <Stubs.dll>. Idempotent: a marker type records that the assembly is weaved.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace Weaver
{
    /// <summary>
    /// Rewrites the compiled game assembly in place with Mono.Cecil. Each method with a body, a
    /// Mirror.CommandAttribute and a last parameter typed Mirror.NetworkConnectionToClient gets a
    /// prologue that replaces a null sender with NetworkServer.localConnection, which is looked up
    /// in the stubs assembly. A marker type is added last, so a later run returns early without
    /// writing.
    /// </summary>
    public static class Program
    {
        private const string MarkerName = "<MirrorWeaver>Processed";

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Weaver <game assembly> <Stubs.dll>");
                return 2;
            }
            string assemblyPath = Path.GetFullPath(args[0]);
            string stubsPath = Path.GetFullPath(args[1]);
            try
            {
                Console.WriteLine(Weave(assemblyPath, stubsPath));
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Weaver: error: {e.Message}");
                return 1;
            }
        }

        private static string Weave(string assemblyPath, string stubsPath)
        {
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(Path.GetDirectoryName(assemblyPath));
            resolver.AddSearchDirectory(Path.GetDirectoryName(stubsPath));
            bool symbols = File.Exists(Path.ChangeExtension(assemblyPath, ".pdb"));
            using var stubs = ModuleDefinition.ReadModule(stubsPath, new ReaderParameters { AssemblyResolver = resolver });
            using var module = ModuleDefinition.ReadModule(assemblyPath, new ReaderParameters { ReadWrite = true, ReadSymbols = symbols, AssemblyResolver = resolver });
            if (module.Types.Any(t => t.Name == MarkerName))
            {
                return $"Weaver: {module.Name} already weaved, nothing to do";
            }

            var localConnection = stubs.GetType("Mirror.NetworkServer")?.Properties.FirstOrDefault(p => p.Name == "localConnection")?.GetMethod
                ?? throw new InvalidOperationException($"Mirror.NetworkServer.localConnection not found in {stubsPath}");
            var getLocalConnection = module.ImportReference(localConnection);

            int count = 0;
            foreach (var method in module.GetTypes().SelectMany(t => t.Methods))
            {
                var sender = method.Parameters.LastOrDefault();
                if (!method.HasBody || sender == null || sender.ParameterType.FullName != "Mirror.NetworkConnectionToClient"
                    || !method.CustomAttributes.Any(a => a.AttributeType.FullName == "Mirror.CommandAttribute"))
                {
                    continue;
                }
                // if (sender == null) sender = NetworkServer.localConnection;
                method.Body.SimplifyMacros();
                var il = method.Body.GetILProcessor();
                var first = method.Body.Instructions[0];
                il.InsertBefore(first, il.Create(OpCodes.Ldarg, sender));
                il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
                il.InsertBefore(first, il.Create(OpCodes.Call, getLocalConnection));
                il.InsertBefore(first, il.Create(OpCodes.Starg, sender));
                method.Body.OptimizeMacros();
                count++;
            }

            module.Types.Add(new TypeDefinition(string.Empty, MarkerName, TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed, module.TypeSystem.Object));
            module.Write(new WriterParameters { WriteSymbols = symbols });
            return $"Weaver: {count} command(s) given their sender";
        }
    }
}
