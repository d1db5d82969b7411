/*
 * Turns the DataTable built from the pfs input into float arrays and answers hazard lookups as a
 * step function, either over a velocity/depth grid or over velocity×depth intervals with one
 * hazard each. Header entries that don't parse become NaN and never match a lookup, while grid
 * cells that don't parse stay 0.
 */
using System;
using System.Linq;
using System.Data;
using System.Globalization;

namespace LANNOLOR.HazardMapping.Engine
{
    /*The Design Hazard lookup table*/
    public class VelocityDepthHazardTable 
    {
        /// <summary>
        /// Holds the lower bounds of the VxH intervals, parallel to _hazardArray.
        /// </summary>
        private float[] _coefArray; //array of the product predefined value: speedVelocity*depth
        private float[] _hazardArray; //hazard values
        private float[] _velocityArray;
        private float[] _depthArray;
        /// <summary>
        /// Indexed [depth, velocity], which is transposed from the DataTable, whose rows are
        /// velocities.
        /// </summary>
        private float[,] _depthVelTable;
        VelocityDepthTableType _tableType;


        //Constructor: initialize the above arrays from a given Table
        public VelocityDepthHazardTable(DataTable tabData, VelocityDepthTableType tableType)
        {
            // With a null table the constructor leaves every array null and _tableType at its
            // default.
            if (tabData == null)
                return;

            _tableType = tableType;

            if(_tableType==VelocityDepthTableType.VelocityDepthHazard)
            {
                // The first column and the first row hold labels, so the counts exclude them; for
                // example, a table with 4 columns and 3 rows gives 3 depths and 2 velocities.
                _depthArray = new float[tabData.Columns.Count-1];
                _velocityArray = new float[tabData.Rows.Count-1];
                _depthVelTable = new float[_depthArray.Length, _velocityArray.Length];
                
                float d;                
                for (int i = 0; i < _depthArray.Length;i++ )
                {
                    _depthArray[i] = float.NaN;
                    if (float.TryParse(tabData.Rows[0][i+1].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {
                        _depthArray[i] = d;
                    }
                }
                for (int i = 0; i < _velocityArray.Length; i++)
                {
                    _velocityArray[i] = float.NaN;
                    if (float.TryParse(tabData.Rows[i + 1][0].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {
                        _velocityArray[i] = d;
                    }
                }
                for (int i = 0; i < _velocityArray.Length; i++)
                {
                    for (int j = 0; j < _depthArray.Length; j++)
                    {
                        if (float.TryParse(tabData.Rows[i + 1][j+1].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                        {
                            // A cell that doesn't parse keeps the array default of 0, unlike the
                            // headers, which become NaN.
                            _depthVelTable[j,i] = d;
                        }
                    }
                }
            }

            if (_tableType == VelocityDepthTableType.MultiplyHazardIntervals)
            {
                // Both arrays take the column count. Row 0 supplies the interval bounds and row 1
                // the hazards.
                _coefArray = new float[tabData.Columns.Count];
                _hazardArray = new float[tabData.Columns.Count];

                float d;
                for (int i = 0; i < _coefArray.Length; i++)
                {
                    _coefArray[i] = float.NaN;
                    if (float.TryParse(tabData.Rows[0][i].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {
                        _coefArray[i] = d;
                    }
                }
                for (int i = 0; i < _hazardArray.Length; i++)
                {
                    _hazardArray[i] = float.NaN;
                    if (float.TryParse(tabData.Rows[1][i].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {
                        _hazardArray[i] = d;
                    }
                }
            }
                     
        }

        public VelocityDepthTableType TableType { get { return _tableType; } }



        /// <summary>
        /// Get the hazard index value from given velocity and depth
        /// </summary>
        public float GetHazard(float velocity, float depth)
        {          
            float v = 0;

            switch(_tableType)
            {
                case VelocityDepthTableType.VelocityDepthHazard:
                    // Only the velocity array is checked here. The placeholder table from
                    // ToolInputPfsFile has one column and one row, so it fails this check and
                    // throws.
                    if (_velocityArray.Length == 0)
                        throw new Exception(Properties.Resources.Error_parameter_table_empty);  

                    int IdxVel = _FindIndex(_velocityArray, velocity);
                    int IdxDepth = _FindIndex(_depthArray, depth);

                    // A value below the first header entry on either axis gives -1.
                    if (IdxVel < 0 || IdxDepth < 0)
                        v = -1; //no flood 
                    else
                        v = _depthVelTable[IdxDepth, IdxVel];
                    break;
                case VelocityDepthTableType.MultiplyHazardIntervals:                    
                    // For example, velocity 2 and depth 0.5 give 1.0; with bounds {0, 0.5, 1.25}
                    // the lookup lands on index 1 and returns _hazardArray[1].
                    float Product = (velocity * depth); //caculate the product value

                    if(_coefArray.Length ==0)
                        throw new Exception(Properties.Resources.Error_parameter_table_empty);                
                    int Idx = _FindIndex(_coefArray, Product);
                    if (Idx < 0)
                        v = -1; //no flood
                    else
                    {
                        if (_hazardArray.Length == 0)
                            throw new Exception(Properties.Resources.Error_parameter_table_empty);  
                        v = _hazardArray[Idx];
                    }
                    break;
            }
            return v;
        }

        /// <summary>
        /// Scans from the end and returns the highest index whose entry is at most value. On
        /// ascending headers this picks the interval containing value, with no interpolation: for
        /// {0, 0.5, 1.0}, 0.7 gives 1, 1.5 gives 2 and -0.1 gives -1. NaN entries fail every
        /// comparison and are skipped.
        /// </summary>
        private int _FindIndex(float[] array, float value)
        {      
            int Idx = array.Length - 1;  //Return this index if value >= last array value           
            // Exits early when value is below the first entry. If array[0] is NaN this test is
            // false, and the scan decides the result.
            if(value < array[0])
                return -1;
            while(Idx >=0)
            {
                if (array[Idx] <= value)
                    return Idx;
                --Idx;
            }
            return -1;
        }
    }
}
