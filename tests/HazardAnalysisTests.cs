/*
 * Builds small flood results in the stubs' file formats, runs HazardAnalysis on the set-up that a
 * Workspace loads, and reopens the maps it writes to compare them cell by cell with the arrays
 * below. Each test first writes result.dfs2 or result.dfsu into the workspace folder and only then
 * constructs and runs the analysis, so the input exists before the Execute call. Later steps in
 * one test overwrite the same result file. Variants of the set-up come from the strings passed to
 * Workspace.Load, and failures are checked through the lines the workspace collects in Messages.
 */
using System;
using System.IO;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Generic.MikeZero.DFS;
using LANNOLOR.Generic.MikeZero.DFS.dfs123;
using LANNOLOR.Generic.MikeZero.DFS.dfsu;
using LANNOLOR.HazardMapping.Engine;
using LANNOLOR.HazardMapping.Engine.Properties;
using Xunit;

namespace LANNOLOR.FloodMapping.Engine.Tests
{
    /// <summary>the analysis as RunEngine runs it behind the licence check, on results made here</summary>
    public class HazardAnalysisTests
    {
        /// <summary>
        /// D is written into the inputs as their delete value and also appears in the expected
        /// outputs, where it requires the analysis to leave that cell undefined; the fourth cell
        /// holds D at every step.
        /// </summary>
        private const float D = 1e-35f; // delete value
        private static readonly DateTime Start = new DateTime(2026, 1, 1);

        // three time steps of four cells (the last one without values): water depth, U and V velocity, surface
        private static readonly float[][] Depth = { new[] { 0.2f, 0.05f, 0.6f, D }, new[] { 0.6f, 0.5f, 0.6f, D }, new[] { 1.2f, 0.3f, 0.6f, D } };
        /// <summary>
        /// U and V give the expected speed as √(u²+v²): cell 0 at step 1 is √(1.2²+1.6²) = √4 = 2,
        /// and (0.6, 0.8) gives 1.
        /// </summary>
        private static readonly float[][] U = { new[] { 0.6f, 0f, 0f, D }, new[] { 1.2f, 0.6f, 0f, D }, new[] { 0f, 0f, 0f, D } };
        private static readonly float[][] V = { new[] { 0.8f, 0f, 0f, D }, new[] { 1.6f, 0.8f, 0f, D }, new[] { 0f, 0f, 0f, D } };
        /// <summary>
        /// The per-cell maximum of these is what static item 7 must hold: cell 0 gives max(1, 1.4,
        /// 2) = 2, cell 1 gives max(1, 1.5, 1.3) = 1.5, and cell 2 stays 1.
        /// </summary>
        private static readonly float[][] Surface = { new[] { 1f, 1f, 1f, D }, new[] { 1.4f, 1.5f, 1f, D }, new[] { 2f, 1.3f, 1f, D } };
        // √(u²+v²), and the example's table looked up with it and the depth
        private static readonly float[][] Speed = { new[] { 1f, 0f, 0f, D }, new[] { 2f, 1f, 0f, D }, new[] { 0f, 0f, 0f, D } };
        /// <summary>
        /// Expected first dynamic item; its per-cell maximum over the steps is static item 1, e.g.
        /// cell 1 gives max(-1, 2, 1) = 2 and cell 0 gives max(1, 3, 2) = 3.
        /// </summary>
        private static readonly float[][] Hazard = { new[] { 1f, -1f, 1f, D }, new[] { 3f, 2f, 1f, D }, new[] { 2f, 1f, 1f, D } };

        /// <summary>
        /// Writes a 2 × 2 grid of 10-unit cells whose four values per step are the four cells.
        /// Items are numbered from 1 in argument order, and each is identified only by its eumItem,
        /// with an undefined unit.
        /// </summary>
        private static void MakeGrid(string fileName, params (eumItem item, float[][] steps)[] items)
        {
            Dfs2Builder builder = Dfs2Builder.Create("result", "tests", 0);
            builder.DeleteValueFloat = D;
            builder.SetTemporalAxis(new DfsFactory().CreateTemporalEqCalendarAxis(eumUnit.eumUsec, Start, 0, 3600));
            builder.SetSpatialAxis(new DfsAxisEqD2(2, 2, 0, 0, 10, 10));
            foreach ((eumItem item, float[][] steps) in items)
                builder.AddDynamicItem(item.ToString(), new eumQuantity(item, eumUnit.eumUUnitUndefined), DfsSimpleType.Float, DataValueType.Instantaneous);
            builder.CreateFile(fileName);
            builder.AddStaticItem("Bathymetry", eumQuantity.UnDefined, new float[] { -1, -2, -3, -4 });
            IDfs2File file = builder.GetFile();
            for (int i = 0; i < items.Length; i++)
                for (int step = 0; step < items[i].steps.Length; step++)
                    file.WriteItemTimeStep(i + 1, step, step * 3600, items[i].steps[step]);
            // Close is what writes the file here, so it must come after the last WriteItemTimeStep
            // and before the analysis runs.
            file.Close();
        }

        // the grid's three first cells as the elements of a mesh, at half-hour time steps
        private static void MakeMesh(string fileName, params (eumItem item, float[][] steps)[] items)
        {
            DfsuBuilder builder = DfsuBuilder.Create(DfsuFileType.Dfsu2D);
            // Half-hour steps put step 1 at 0.5 hours, which is why the mesh time to peak is 0.5
            // where the grid's is 1.
            builder.SetTimeInfo(Start, 1800);
            builder.SetElementIds(new[] { 1, 2, 3 });
            builder.SetElements(new[] { new[] { 1, 2, 3 }, new[] { 2, 4, 3 }, new[] { 3, 4, 5 } });
            builder.SetNodeIds(new[] { 1, 2, 3, 4, 5 });
            builder.SetNodes(new double[] { 0, 10, 0, 10, 0 }, new double[] { 0, 0, 10, 10, 20 }, new float[] { -1, -1, -2, -2, -3 }, new[] { 1, 1, 0, 0, 1 });
            foreach ((eumItem item, float[][] steps) in items)
                builder.AddDynamicItem(item.ToString(), new eumQuantity(item, eumUnit.eumUUnitUndefined));
            DfsuFile file = builder.CreateFile(fileName);
            for (int i = 0; i < items.Length; i++)
                for (int step = 0; step < items[i].steps.Length; step++)
                    file.WriteItemTimeStep(i + 1, step, step * 1800, items[i].steps[step][..3]);
            file.Close();
        }

        /// <summary>
        /// Each run gets its own load of the set-up, made with the strings passed for that run.
        /// </summary>
        private static HazardAnalysis Analysis(Workspace workspace, params string[] replacements)
        {
            return new HazardAnalysis(workspace.Load(replacements));
        }

        /// <summary>
        /// Item numbers count from 1; the summary maps are read as step 0 of ordinary items, not
        /// through ReadStaticItemNext.
        /// </summary>
        private static float[] Read(IDfs2File file, int item, int step)
        {
            return file.ReadItemTimeStep(item, step).Data;
        }

        [Fact]
        public void GridResultMapsToDynamicAndStaticMaps()
        {
            using (Workspace workspace = new Workspace())
            {
                MakeGrid(Path.Combine(workspace.Folder, "result.dfs2"), (eumItem.eumIWaterDepth, Depth), (eumItem.eumIuVelocity, U),
                    (eumItem.eumIvVelocity, V), (eumItem.eumISurfaceElevation, Surface));

                // The run writes hazard_maps_dynamic.dfs2, with a step per input step, and
                // hazard_maps.dfs2, with the summaries, into the workspace folder; both are opened
                // below.
                Analysis(workspace).ExecuteDFS2Analysis();

                IDfs2File dynamicMap = DfsFileFactory.Dfs2FileOpen(Path.Combine(workspace.Folder, "hazard_maps_dynamic.dfs2"), null);
                Assert.Equal(3, dynamicMap.FileInfo.TimeAxis.NumberOfTimeSteps);
                for (int step = 0; step < 3; step++)
                {
                    // Dynamic item 1 is the hazard from the table, and item 2 the speed computed
                    // from U and V.
                    Assert.Equal(Hazard[step], Read(dynamicMap, 1, step));
                    Assert.Equal(Speed[step], Read(dynamicMap, 2, step));
                }
                // static items: hazard max, time to peak, duration (hours over the depth 1.5 threshold), velocity max, ...
                IDfs2File staticMap = DfsFileFactory.Dfs2FileOpen(Path.Combine(workspace.Folder, "hazard_maps.dfs2"), null);
                Assert.Equal(new[] { 3f, 2f, 1f, D }, Read(staticMap, 1, 0));
                // Time to peak in hours: cells 0 and 1 reach their highest hazard and speed at
                // step 1, one hour in. Cell 2's hazard and speed never change, so it gives step 0.
                Assert.Equal(new[] { 1f, 1f, 0f, D }, Read(staticMap, 2, 0));
                Assert.Equal(new[] { 1.5f, 1f, D, D }, Read(staticMap, 3, 0));
                // Speed maximum per cell: cell 0 gives max(1, 2, 0) = 2, cell 1 gives max(0, 1, 0)
                // = 1, and cell 2 stays 0.
                Assert.Equal(new[] { 2f, 1f, 0f, D }, Read(staticMap, 4, 0));
            }
        }

        [Fact]
        public void GridItemsAreTakenByTheirQuantity()
        {
            using (Workspace workspace = new Workspace())
            {
                // a water level is the surface, not the depth
                MakeGrid(Path.Combine(workspace.Folder, "result.dfs2"), (eumItem.eumIWaterDepth, Depth), (eumItem.eumIuVelocity, U),
                    (eumItem.eumIvVelocity, V), (eumItem.eumIWaterLevel, Surface));
                Analysis(workspace).ExecuteDFS2Analysis();
                // With the surface given as a water level, the hazard at step 2 still matches the
                // surface-elevation run. Static item 7 below holds the per-cell surface maximum of
                // that item.
                Assert.Equal(Hazard[2], Read(DfsFileFactory.Dfs2FileOpen(Path.Combine(workspace.Folder, "hazard_maps_dynamic.dfs2"), null), 1, 2));
                Assert.Equal(new[] { 2f, 1.5f, 1f, D }, Read(DfsFileFactory.Dfs2FileOpen(Path.Combine(workspace.Folder, "hazard_maps.dfs2"), null), 7, 0));

                // without a surface item, the maps that don't need it are made
                MakeGrid(Path.Combine(workspace.Folder, "result.dfs2"), (eumItem.eumIWaterDepth, Depth), (eumItem.eumIuVelocity, U), (eumItem.eumIvVelocity, V));
                // With Output_Surface emptied and no surface item in the file, the check is only
                // that no input load error of any kind is logged, since messages are matched by
                // their prefix.
                Analysis(workspace, "Output_Surface = 'Max'", "Output_Surface = ''").ExecuteDFS2Analysis();
                Assert.DoesNotContain(workspace.Messages, message => message.StartsWith("MESSAG Input file load error"));
            }
        }

        [Fact]
        public void MeshResultMapsToDynamicAndStaticMaps()
        {
            using (Workspace workspace = new Workspace())
            {
                MakeMesh(Path.Combine(workspace.Folder, "result.dfsu"), (eumItem.eumIWaterDepth, Depth),
                    (eumItem.eumICurrentSpeed, Speed), (eumItem.eumISurfaceElevation, Surface));

                // The set-up's bar-quoted file name is changed from the .dfs2 to the .dfsu ending,
                // so the mesh analysis has a matching input.
                Analysis(workspace, ".dfs2|", ".dfsu|").ExecuteDFSuAnalysis();

                DfsuFile dynamicMap = DfsFileFactory.DfsuFileOpen(Path.Combine(workspace.Folder, "hazard_maps_dynamic.dfsu"));
                Assert.Equal(3, dynamicMap.NumberOfTimeSteps);
                for (int step = 0; step < 3; step++)
                {
                    // There are three values per step, one per element as MakeMesh wrote them; the
                    // speed equals the current speed item written in, not one computed from U and
                    // V.
                    Assert.Equal(Hazard[step][..3], dynamicMap.ReadItemTimeStep(1, step).Data);
                    Assert.Equal(Speed[step][..3], dynamicMap.ReadItemTimeStep(2, step).Data);
                }
                // the time to peak and the duration are in hours
                DfsuFile staticMap = DfsFileFactory.DfsuFileOpen(Path.Combine(workspace.Folder, "hazard_maps.dfsu"));
                Assert.Equal(new[] { 3f, 2f, 1f }, staticMap.ReadItemTimeStep(1, 0).Data);
                // Step 1 of the mesh is 1800 s, 0.5 hours, and it is the peak step for cells 0 and
                // 1.
                Assert.Equal(new[] { 0.5f, 0.5f, 0f }, staticMap.ReadItemTimeStep(2, 0).Data);
                Assert.Equal(new[] { 1f, 0.5f, D }, staticMap.ReadItemTimeStep(3, 0).Data);
            }
        }

        [Fact]
        public void MissingInputIsLogged()
        {
            using (Workspace workspace = new Workspace())
            {
                MakeGrid(Path.Combine(workspace.Folder, "result.dfs2"), (eumItem.eumIuVelocity, U), (eumItem.eumIvVelocity, V), (eumItem.eumISurfaceElevation, Surface));
                Analysis(workspace).ExecuteDFS2Analysis();
                // Messages is a collection of lines and Contains needs an equal item, so this
                // depends on the prefix and the resource text together.
                Assert.Contains("MESSAG Input file load error: " + Resources.Error_water_depth, workspace.Messages);

                MakeMesh(Path.Combine(workspace.Folder, "result.dfsu"), (eumItem.eumIWaterDepth, Depth), (eumItem.eumISurfaceElevation, Surface));
                Analysis(workspace, ".dfs2|", ".dfsu|").ExecuteDFSuAnalysis();
                // The mesh is given a depth and a surface but no current speed item.
                Assert.Contains("ERROR - Input file did not obtain curent speed", workspace.Messages);

                MakeGrid(Path.Combine(workspace.Folder, "result.dfs2"), (eumItem.eumIWaterDepth, Depth), (eumItem.eumIuVelocity, U),
                    (eumItem.eumIvVelocity, V), (eumItem.eumISurfaceElevation, Surface));
                // A speed line reduced to the single value 0 is expected to be reported as an
                // empty parameter table.
                Analysis(workspace, "speed = '0, 1, 2'", "speed = '0'").ExecuteDFS2Analysis();
                Assert.Contains("MESSAG Input file load error: " + Resources.Error_parameter_table_empty, workspace.Messages);
            }
        }
    }
}
