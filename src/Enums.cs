/*
 * Declares the enumerations the hazard engine shares: land use, log severity, velocity-depth table
 * kinds, hazard computation methods, variable kinds and analysis kinds.
 */
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Generic.MikeZero.DFS;

namespace LANNOLOR.HazardMapping.Engine
{
    /// <summary>
    /// No member sets an explicit value, so each takes its position, counting from zero.
    /// </summary>
    public enum LandUse
    {
        Pasture,
        Woodland,
        Urban
    }

    public enum LogSevertiy
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public enum VelocityDepthTableType
    {
        VelocityDepthHazard,
        MultiplyHazardIntervals,
    }

    public enum HazardComputationMethod
    {
        Tabular,
        TabularVxH,
        UK1,
        UK2,
        Italy
    }

    public enum VariableType
    {
        Hazard,
        WaterLevel,
        Velocity,
        Surface
    }

    public enum AnalysisType
    {
        Hazard,
        MaxHazard,
        MinHazard,
        PeakTime
    }
}
