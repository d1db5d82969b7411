using System;
using System.Linq;

namespace LANNOLOR.HazardMapping.Engine
{
    /// <summary>
    /// Computes a flood hazard value from velocity and depth, using either a lookup table or one of
    /// the closed-form UK or Italy formulas selected by HazardMethod.
    /// </summary>
    public class HazardComputationFormula
    {
        /// <summary>
        /// Twice gravitational acceleration, so v*v/_2G is the velocity head; e.g. 2 m/s gives
        /// 4/19.646 ≈ 0.204.
        /// </summary>
        private const float _2G= 19.646f; //19.646 = 9.81*2;
        private HazardComputationMethod _hazardMethod;
        VelocityDepthHazardTable _velocityDepthHazardTable;
        /// <summary>
        /// Added to velocity in both UK formulas before multiplying by depth.
        /// </summary>
        private float _uK_n=.5f; //depth associated velocity
        private LandUse _dominantLandUse = LandUse.Urban;
        private float _fac = 1;

        /// <summary>
        /// Constructor: Hazard Index Computation class
        /// </summary>
        public HazardComputationFormula(HazardComputationMethod hazardMethod = HazardComputationMethod.Tabular,            
            VelocityDepthHazardTable velocityDepthHazardTable=null)
        {            
            _hazardMethod = hazardMethod;
            // The tabular methods need a non-null table here; the formula methods never read it.
            _velocityDepthHazardTable = velocityDepthHazardTable;
        }

        #region properties
        public float  Fac 
        { 
            get { return _fac; } 
            set { _fac = value; } 
        }
        public LandUse DominantLandUse
        {
            get { return _dominantLandUse; }
            set { _dominantLandUse =value; }
        }

        public HazardComputationMethod HazardMethod 
        { 
            get { return _hazardMethod; } 
            set { _hazardMethod = value; } 
        }
     
        public float UK_n
        {
            get { return _uK_n; }
            set { _uK_n = value; }
        }
        #endregion
              

        /// <summary>
        /// Get Hazard value based on the based on the H*V velocity.  Hazard is also called Flood Hazard, Design Hazard, Hazard index, Flood 
        /// protection index. The formulars used her refer to the original Hazard Mapping manual.
        /// </summary>
        public float GetHazard( float velocity, float depth)
        {            
            float hazard = 0;
            float DF = 0;
            // Any method not listed below leaves hazard at 0.
            switch(HazardMethod)
            {              
                case HazardComputationMethod.Tabular: //customized table: first row for depth with 1, first column for velocity column
                    hazard = _velocityDepthHazardTable.GetHazard(velocity, depth);
                    break;
                case HazardComputationMethod.TabularVxH://customized table: first row for VxH and second column for hazard
                    // Both tabular cases call the same lookup; the table's own type decides how
                    // velocity and depth are combined.
                    hazard = _velocityDepthHazardTable.GetHazard(velocity, depth);
                    break;
                case HazardComputationMethod.UK1:  //UK method 1
                    DF = _GetDF(velocity, depth, HazardMethod);
                    // Example: depth 0.5, velocity 1, UK_n 0.5 and DF 1 give 0.5*1.5+1 = 1.75.
                    hazard = (depth * (velocity + UK_n) + DF);
                    break;
                case HazardComputationMethod.UK2:
                    DF = _GetDF(velocity, depth, HazardMethod);
                    hazard = (depth * (velocity + UK_n) + DF);
                    break;
                case HazardComputationMethod.Italy:
                    // Depth plus Fac times velocity head; e.g. depth 1, velocity 2 and Fac 1 give
                    // about 1.204.
                    hazard = depth + Fac*(velocity*velocity/_2G);
                    break;                 
            }
            return hazard;
        }

        #region private methods
        /// <summary>
        /// Get debris factor based on UK method 1 & 2 and depth, velocity, Land use 
        /// </summary>
        private float _GetDF(float velocity,  float depth, HazardComputationMethod method)
        {
            // Stays 0 when no rule matches, including land uses not listed under UK2.
            float DF = 0; //debris factor based on depth, velocity, land use
            switch(method)
            {               
                case HazardComputationMethod.UK1:
                    DF = 0.5f ; //see table from report, working sheet for flood hazard
                    // Strictly greater than 0.25, so a depth of exactly 0.25 keeps 0.5, whereas
                    // the UK2 rules use >= 0.25.
                    if(depth>0.25)
                        DF = 1;
                    break;
                case HazardComputationMethod.UK2:                    
                    switch(DominantLandUse)
                    {
                         // Pasture only reaches 0.5, and only above 0.75 m depth or above 2 m/s.
                         case LandUse.Pasture:
                            if(depth > .75 || velocity > 2)
                                DF = 0.5f;
                            break;
                        case LandUse.Woodland:
                            // The check below overrides this one, so the higher factor must be
                            // assigned last.
                            if(depth>=.25)
                                DF = 0.5f ;
                            if(depth > .75 || velocity > 2)
                                DF = 1;
                            break;
                        case LandUse.Urban:
                            // Urban gets 1 once depth reaches 0.25 or velocity exceeds 2,
                            // otherwise 0.
                            if(depth>=.25)
                                DF = 1;
                            if(depth > .75 || velocity > 2)
                                DF = 1; //refer to uk2-method
                             break;                       
                    }
                    break;
            }
            return DF;

        }
        #endregion

    }
}
