/*
 * Runs the whole engine on the example set-up and checks that, without a licence, it logs the
 * refusal and writes no hazard maps.
 */
using System;
using System.IO;
using LANNOLOR.HazardMapping.Engine;
using Xunit;

namespace LANNOLOR.FloodMapping.Engine.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void EngineStopsAtTheLicenceCheck()
        {
            // RunEngine keeps logging to this folder's .log for the rest of the run, so the folder stays
            string folder = Path.Combine(AppContext.BaseDirectory, "StartJob");
            Directory.CreateDirectory(folder);
            string input = Path.Combine(folder, "FloodHazard.pfs");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FloodHazard.pfs"), input, true);
            // An old log is removed so the assertion below can only match text from this run.
            File.Delete(Path.ChangeExtension(input, "log"));

            Program.RunEngine(input);

            Assert.Contains("License is not acquired.  Simulation will not start.", File.ReadAllText(Path.Combine(folder, "FloodHazard.log")));
            Assert.Empty(Directory.GetFiles(folder, "hazard_maps*"));
        }
    }
}
