/*
 * Checks the hazard rules piece by piece: the formula of each computation method against
 * hand-worked values, a velocity-times-depth table look-up, and the per-cell statistics that
 * VariableForAnalysis gathers over time steps.
 */
using System.Data;
using LANNOLOR.HazardMapping.Engine;
using Xunit;

namespace LANNOLOR.FloodMapping.Engine.Tests
{
    public class HazardRulesTests
    {
        /// <summary>
        /// Each UK expected value equals depth × (velocity + 0.5) + DF, e.g. 0.25 × 1.5 + 0.5 =
        /// 0.875; the DF comments give the depth factor each case should pick by land use, depth
        /// and velocity.
        /// </summary>
        [Theory]
        [InlineData(HazardComputationMethod.UK1, LandUse.Urban, 0.25f, 1f, 0.875f)]   // DF 0.5 up to 0.25 m
        [InlineData(HazardComputationMethod.UK1, LandUse.Urban, 0.3f, 1f, 1.45f)]     // DF 1 above
        [InlineData(HazardComputationMethod.UK2, LandUse.Pasture, 0.5f, 1f, 0.75f)]   // DF 0
        [InlineData(HazardComputationMethod.UK2, LandUse.Pasture, 0.5f, 2.5f, 2.0f)]  // DF 0.5 over 2 m/s
        [InlineData(HazardComputationMethod.UK2, LandUse.Woodland, 0.5f, 1f, 1.25f)]  // DF 0.5 from 0.25 m
        [InlineData(HazardComputationMethod.UK2, LandUse.Woodland, 1f, 1f, 2.5f)]     // DF 1 over 0.75 m
        [InlineData(HazardComputationMethod.UK2, LandUse.Urban, 0.2f, 1f, 0.3f)]      // DF 0 below 0.25 m
        [InlineData(HazardComputationMethod.UK2, LandUse.Urban, 0.5f, 1f, 1.75f)]     // DF 1 from 0.25 m
        [InlineData(HazardComputationMethod.Italy, LandUse.Urban, 1f, 2f, 1.1018019f)] // depth + Fac v²/2g, Fac 0.5
        public void FormulaGivesHazardOfEachMethod(HazardComputationMethod method, LandUse landUse, float depth, float velocity, float expected)
        {
            HazardComputationFormula formula = new HazardComputationFormula(method) { DominantLandUse = landUse, Fac = 0.5f };
            // Compared to five decimal places, which absorbs float rounding.
            Assert.Equal(expected, formula.GetHazard(velocity, depth), 5);
        }

        // the Tabular look-up, a value below the table among them, is the grid job's
        [Fact]
        public void VxHTableLooksUpTheHazard()
        {
            // Columns added without a type hold strings, so each cell is given as text.
            DataTable vxh = new DataTable();
            vxh.Columns.Add();
            vxh.Columns.Add();
            vxh.Rows.Add("0.1", "1.5");
            vxh.Rows.Add("1", "2");
            HazardComputationFormula tabularVxH = new HazardComputationFormula(HazardComputationMethod.TabularVxH,
                new VelocityDepthHazardTable(vxh, VelocityDepthTableType.MultiplyHazardIntervals));
            // The products of speed and depth here are 1, 2 and 0.05; the last is smaller than
            // every value in the table and gives -1.
            Assert.Equal(1f, tabularVxH.GetHazard(2f, 0.5f));
            Assert.Equal(2f, tabularVxH.GetHazard(2f, 1f));
            Assert.Equal(-1f, tabularVxH.GetHazard(0.1f, 0.5f));
        }

        [Fact]
        public void StatisticsFollowTheirThresholds()
        {
            const float noValue = -99f;
            VariableForAnalysis variable = new VariableForAnalysis(true, true, true, true, true, true)
            {
                NoValue = noValue, StartThreshold = 0.3f, PeakThreshold = 0.01f, DurationThreshold = 1f
            };
            // One value per step, for a single cell.
            variable.DataSize = 1;
            // The NoValue step must be skipped, otherwise the minimum would be -99 rather than
            // 0.1.
            float[] values = { 0.5f, 0.7f, 0.9f, 2f, 2.005f, noValue, 0.1f };
            for (int step = 0; step < values.Length; step++)
                variable.ProcessStep(new[] { values[step] }, step, 1);

            Assert.Equal(0.1f, variable.MinValue[0]);
            Assert.Equal(2f, variable.MaxValue[0]);      // 2.005 is within the peak threshold
            Assert.Equal(3f, variable.TimeToPeak[0]);
            Assert.Equal(2f, variable.TimeToStart[0]);   // 0.7 is within the start threshold of 0.5, 0.9 is not
            Assert.Equal(2f, variable.Duration[0]);      // 2 and 2.005 over the duration threshold
        }
    }
}
