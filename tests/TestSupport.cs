/*
 * Finds the content pack by walking up from the test binary folder, copies it to the temp folder
 * when a test needs to change files, and records the messages raised through the engine log event
 * while a capture object lives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide loop: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valvator.Tests
{
    public static class Paths
    {
        /// <summary>
        /// Computed once, on first use; if no ancestor holds ContentPack, the throw fails type
        /// initialization.
        /// </summary>
        public static string Root { get; } = FindRoot();

        public static string ContentPack => Path.Combine(Root, "ContentPack");

        // A copy of the content pack in the temp folder, for a test that changes its files.
        public static string CopyContentPack(string name)
        {
            // A reused name overwrites matching files, but leaves extra files from earlier runs in
            // place.
            var pack = Path.Combine(Path.GetTempPath(), name);
            foreach (var file in Directory.GetFiles(ContentPack, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(pack, Path.GetRelativePath(ContentPack, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            return pack;
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Stops at the nearest ancestor that holds ContentPack, such as the project folder
            // above bin.
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "ContentPack")))
            {
                dir = dir.Parent;
            }
            return dir?.FullName ?? throw new DirectoryNotFoundException("ContentPack");
        }
    }

    // Collects the log lines written while it lives.
    public sealed class LogCapture : IDisposable
    {
        private readonly List<(LogType type, string text)> _lines = new();

        public LogCapture()
        {
            Debug.PrintToConsole = false;
            Application.logMessageReceived += OnLog;
        }

        /// <summary>
        /// Exception entries count as errors too.
        /// </summary>
        public IEnumerable<string> Errors => _lines.Where(l => l.type is LogType.Error or LogType.Exception).Select(l => l.text);

        /// <summary>
        /// Substring match, case-sensitive.
        /// </summary>
        public bool Has(string fragment) => _lines.Any(l => l.text.Contains(fragment));

        /// <summary>
        /// Captured lines stay readable after unsubscribing.
        /// </summary>
        public void Dispose() => Application.logMessageReceived -= OnLog;

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            lock (_lines)
            {
                _lines.Add((type, condition));
            }
        }
    }
}
