using System;
using System.Collections.Generic;
using System.IO;
using LANNOLOR.HazardMapping.Engine;
using Xunit;

// the engine logs through one SingletonLogger: tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANNOLOR.FloodMapping.Engine.Tests
{
    /// <summary>a folder for one test, holding the example set-up, and the messages logged meanwhile</summary>
    internal sealed class Workspace : ILog, IDisposable
    {
        /// <summary>
        /// each workspace gets its own new temp folder
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("hazard").FullName;
        public readonly List<string> Messages = new List<string>();

        public Workspace()
        {
            // messages from every engine logger go here until Dispose detaches this workspace, so
            // each test sees only its own
            SingletonLogger.Instance.Attach(this);
        }

        public void Log(object sender, LogEventArgs e)
        {
            Messages.Add(e.Message);
        }

        /// <summary>writes the example set-up into the folder, with each (old, new) text pair replaced</summary>
        public string WriteSetUp(params string[] replacements)
        {
            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FloodHazard.pfs"));
            // replacements come in (old, new) pairs applied in order, so a later pair sees the
            // text earlier pairs produced; an odd count throws on the unpaired last item
            for (int i = 0; i < replacements.Length; i += 2)
                text = text.Replace(replacements[i], replacements[i + 1]);
            // the name never changes, so a second call overwrites the first set-up
            string fileName = Path.Combine(Folder, "FloodHazard.pfs");
            File.WriteAllText(fileName, text);
            return fileName;
        }

        public ToolInputPfsFile Load(params string[] replacements)
        {
            ToolInputPfsFile inputPfs = new ToolInputPfsFile();
            inputPfs.Load(WriteSetUp(replacements));
            return inputPfs;
        }

        public void Dispose()
        {
            SingletonLogger.Instance.Detach(this);
            Directory.Delete(Folder, true);
        }
    }
}
