/*
 * Checks how ToolInputPfsFile reads the example set-up: each test has a Workspace write the set-up
 * with some text swapped, loads it, and compares the parsed properties, the method chosen, and the
 * hazard tables built from the method sections. Workspace also deletes its folder when disposed.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using LANNOLOR.HazardMapping.Engine;
using Xunit;

namespace LANNOLOR.FloodMapping.Engine.Tests
{
    public class ToolInputPfsFileTests
    {
        /// <summary>
        /// The line that every variant replaces to switch the analysis to another method.
        /// </summary>
        private const string TabularSection = "Analysis_Name = 'Tabular'";

        /// <summary>
        /// Flattens a table into rows of floats; empty cells and the corner label become NaN, which
        /// xUnit treats as equal to NaN, and the invariant culture keeps the decimal point from
        /// depending on the machine's locale.
        /// </summary>
        private static float[][] Cells(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row => row.ItemArray.Select(cell =>
                cell is DBNull || cell.ToString() == "Speed/depth" ? float.NaN : float.Parse(cell.ToString(), CultureInfo.InvariantCulture)).ToArray()).ToArray();
        }

        [Fact]
        public void SetUpLoadsAsWritten()
        {
            using (Workspace workspace = new Workspace())
            {
                ToolInputPfsFile inputPfs = workspace.Load();

                // File names come back as full paths inside the folder where the set-up was
                // written.
                Assert.Equal(Path.Combine(workspace.Folder, "result.dfs2"), inputPfs.ResultFile);
                Assert.Equal(1, inputPfs.ResultItem);
                Assert.True(inputPfs.IsGridBasedResult);
                Assert.Equal(HazardComputationMethod.Tabular, inputPfs.ComputationMethod);
                Assert.Equal(new float[,] { { 0.01f, 0.01f, 1.5f }, { 0.01f, 0.01f, 0.5f }, { 0.01f, 0.01f, 0.1f }, { 0.01f, 0.01f, 0.01f } }, inputPfs.Thresholds);
                Assert.Equal(new bool[,] {
                    { true, false, true, true, false, true },
                    { true, false, true, false, false, false },
                    { false, true, false, false, true, false },
                    { false, false, true, false, false, false } }, inputPfs.SelectedAnalysis);
                Assert.Equal(Path.Combine(workspace.Folder, "hazard_maps.dfs2"), inputPfs.OutputFile);
                // Swapping the result to a .dfsu file makes it not grid-based.
                Assert.False(workspace.Load("result.dfs2", "result.dfsu").IsGridBasedResult);
            }
        }

        [Theory]
        [InlineData("TabularVxH", HazardComputationMethod.TabularVxH)]
        [InlineData("uk_method1", HazardComputationMethod.UK1)]
        [InlineData("UK_Method2", HazardComputationMethod.UK2)]
        [InlineData("Italy_Method", HazardComputationMethod.Italy)]
        [InlineData("Unknown", HazardComputationMethod.Tabular)]
        public void AnalysisNameChoosesTheMethod(string analysisName, HazardComputationMethod method)
        {
            using (Workspace workspace = new Workspace())
                Assert.Equal(method, workspace.Load(TabularSection, "Analysis_Name = '" + analysisName + "'").ComputationMethod);
        }

        [Fact]
        public void TabularTableHasADepthRowThenARowPerSpeed()
        {
            using (Workspace workspace = new Workspace())
            {
                // The first row is the depths after a NaN corner; each further row is a speed
                // followed by its hazard per depth.
                Assert.Equal(new[] {
                    new[] { float.NaN, 0.1f, 0.5f, 1f },
                    new[] { 0f, 1f, 1f, 2f },
                    new[] { 1f, 1f, 2f, 3f },
                    new[] { 2f, 2f, 3f, 4f } }, Cells(workspace.Load().HazardData));

                // With only one speed the table shrinks to the corner cell alone.
                DataTable oneSpeed = workspace.Load("speed = '0, 1, 2'", "speed = '0'").HazardData;
                Assert.Equal(new[] { new[] { float.NaN } }, Cells(oneSpeed));
            }
        }

        [Fact]
        public void MethodSectionsGiveTheirParameters()
        {
            using (Workspace workspace = new Workspace())
            {
                // The VxH section gives two rows: the speed-times-depth values, then the hazard
                // for each.
                ToolInputPfsFile vxh = workspace.Load(TabularSection, "Analysis_Name = 'TabularVxH'\n[TabularVxH]\nVxH = '0, 0.5, 1.5'\nHazard = '1, 2, 3'\nEndSect");
                Assert.Equal(new[] { new[] { 0f, 0.5f, 1.5f }, new[] { 1f, 2f, 3f } }, Cells(vxh.HazardData));

                ToolInputPfsFile italy = workspace.Load(TabularSection, "Analysis_Name = 'Italy_Method'\n[Italy_Method]\nFac = 0.8\nEndSect");
                Assert.Equal(0.8f, italy.Fac);
            }
        }

        [Theory]
        [InlineData("Pasture/Arable", LandUse.Pasture)]
        [InlineData("Woodland", LandUse.Woodland)]
        [InlineData("Urban", LandUse.Urban)]
        public void UKMethodGivesNAndLandUse(string landUse, LandUse expected)
        {
            using (Workspace workspace = new Workspace())
            {
                // UK_Method2 reads its parameters from a section named UK_Method, and the land use
                // text maps to the enum, Pasture/Arable to Pasture.
                ToolInputPfsFile inputPfs = workspace.Load(TabularSection, "Analysis_Name = 'UK_Method2'\n[UK_Method]\nn = 0.7\nLandUse = '" + landUse + "'\nEndSect");
                Assert.Equal(0.7f, inputPfs.UK_n_value);
                Assert.Equal(expected, inputPfs.DominantLandUse);
            }
        }
    }
}
