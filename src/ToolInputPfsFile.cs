/*
 * Reads the hazard tool's pfs input into the properties the analysis uses: the result file and
 * item, the computation method with its parameters or lookup table, per-quantity thresholds and
 * the output selections. ReadData walks the TwoD_Results, Data and Output sections in turn, and
 * the method read from Analysis_Name decides which method subsection is read. The tabular builders
 * lay out a DataTable in the shape that VelocityDepthHazardTable parses. Thresholds and selections
 * sit in fixed arrays whose first index is 0 Hazard, 1 Velocity, 2 Depth, 3 Surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using LANNOLOR.SetupEditorEx.Data;
using LANNOLOR.DHIfl;
using System.IO;
using System.Globalization;

namespace LANNOLOR.HazardMapping.Engine
{
    /// <summary>
    ///  the input pfs file for hazard analysis
    /// </summary>
    public class ToolInputPfsFile : LannolorSePfsGlobalBase
    {
        /// <summary>
        /// Keeps this initial value unless the Italy branch of ReadData overwrites it.
        /// </summary>
        private float _fac = 0.5f;
        private float _uK_n_value = .5f;
        private LandUse _dominantLandUse = LandUse.Urban;
        /// <summary>
        /// Rows follow _AnalysisIndex. Columns are Dynamic, Min, Max, TimeToPeak, TimeToStart and
        /// Duration, in the order _ReadSelection sets them.
        /// </summary>
        private bool[,] _selectedAnalysis = new bool[4, 6];  //4 analysises: Hazard, Velocity, Dept, SurfaceElevation with 6 results 
        /// <summary>
        /// Rows follow _ThresholdsIndex. Columns are start, peak and duration.
        /// </summary>
        private float[,] _thresholds = new float[4, 3]; //thresholds:start,peak,duration; order as Hazard, Velocity, Depth, Surface,
        private HazardComputationMethod _computationMethod;

        public bool IsGridBasedResult { get; set; } 

        /// <summary>
        /// the input file of result
        /// </summary>
        public string ResultFile { get; set; }
       
        /// <summary>
        /// index of parameters item for the result
        /// </summary>
        public int ResultItem { get; set; }
        

        /// <summary>
        /// the output result file: this output file will be named as %OutputFile%_hazard.dfsu, %OutputFile%_velocity.dfsu, %OutputFile%_depth.dfsu, %OutputFile%_surface.dfsu
        /// equivalently a *.pfs file to contain all outputs
        /// </summary>
        public string OutputFile { get; set; }

        /// <summary>
        /// velocity depth hazard data
        /// </summary>
        public DataTable HazardData { get; set; }
        
        /// <summary>
        /// threshold array with 2 dimensions: 
        /// the first index corresonding to analaysis order; second index corresonding to properties: start, peak, duration
        /// </summary>
        public float[,] Thresholds { get { return _thresholds; } }

        /// <summary>
        /// the select analysis array with two dimensions:
        /// the first index corresonding to analaysis order; second index corresonding to properties: 
        /// Property array order: Dynamic, Min, Max, TimeToPeak, TimeToStart, Duration 
        /// </summary>
        public bool[,] SelectedAnalysis { get { return _selectedAnalysis; } }


        /// <summary>
        /// Land Use type for UK_Method_2
        /// </summary>
        public LandUse DominantLandUse
        {
            get { return _dominantLandUse; }
            set { _dominantLandUse = value; }
        }
      
        /// <summary>
        /// value needed in UK_Method_2
        /// </summary>
        public float UK_n_value 
        {
            get { return _uK_n_value; }
            set { _uK_n_value = value; }
        }

        /// <summary>
        /// Alpha and Adjusting value needed in Italy_Method
        /// </summary>
        public float  Fac 
        {
            get { return  _fac; }
            set { _fac = value; }
           
        }

        /// <summary>
        /// Hazard, formula or Evacuation_Remaining_time, formula
        /// </summary>
        public HazardComputationMethod ComputationMethod
        {
            get { return _computationMethod; }
            set { _computationMethod = value; }
        }

        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        public ToolInputPfsFile()
        {
            TargetName = "FWE_HazardMapping";
        }
        #endregion        


        /// <summary>
        /// Write *.pfs file 
        /// </summary>
        protected override void WriteData(IntPtr pfsRoot)
        {

            base.WriteData(pfsRoot);
        }


        /// <summary>
        /// read input *.pfs file
        /// </summary>
        protected override void ReadData(IntPtr pfsHandle)
        {
            // The base read runs first; the sections below are then read from the same handle.
            base.ReadData(pfsHandle);

            #region results
            IntPtr pfsTwoD = PfsGetSection(pfsHandle, "TwoD_Results", 1);
            // The current ResultFile is passed as the last argument, as with most reads in this
            // method.
            ResultFile = PfsReadFilename(pfsTwoD, "TwoD_File_Name", 1, 1, ResultFile);
            ResultItem = PfsReadParam<int>(pfsTwoD, "Item_Number", 1, 1, ResultItem);            

            // The == comparison is case-sensitive, so a file ending in .DFS2 is not treated as
            // grid-based.
            IsGridBasedResult = Path.GetExtension(ResultFile) == ".dfs2";
            #endregion

            #region read main data section
            IntPtr pfsData = PfsGetSection(pfsHandle, "Data", 1);

            string analysisname=String.Empty;
            // The four comparisons ignore case. No name here selects Tabular, so Tabular is used
            // only when ComputationMethod already holds it, for example as the enum's default
            // member on a new object.
            analysisname = PfsReadParam<string>(pfsData, "Analysis_Name", 1, 1, analysisname);
            if (String.Compare(analysisname, "TabularVxH",true) == 0)
                ComputationMethod = HazardComputationMethod.TabularVxH;
            if (String.Compare(analysisname, "UK_Method1", true) == 0)
                ComputationMethod = HazardComputationMethod.UK1;
            if (String.Compare(analysisname, "UK_Method2", true) == 0)
                ComputationMethod = HazardComputationMethod.UK2;
            if (String.Compare(analysisname, "Italy_Method", true) == 0)
                ComputationMethod = HazardComputationMethod.Italy;

            #region the velocity depth table: tabular
            if (ComputationMethod == HazardComputationMethod.Tabular)
            {
                IntPtr pfsTabular = PfsGetSection(pfsData, "Tabular",1);

                #region 1. Get the deepth header

                string depthstr = String.Empty;
                depthstr = PfsReadParam<string>(pfsTabular, "depth", 1, 1, depthstr);
                // The depth header is comma-separated and its entries are not trimmed. The later
                // parse with NumberStyles.Any accepts surrounding white space.
                string[] depthArray = depthstr.Split(',');
                #endregion

                #region 2. Get option string speed used for depth
                string speedstr = String.Empty;
                speedstr = PfsReadParam<string>(pfsTabular, "speed", 1, 1, speedstr);
                string[] speedArray = speedstr.Split(',');

                #region 3.  Read the row data
                // One row_N key is read per speed entry, numbered from 1; for example, speed
                // "0,1,2" reads row_1, row_2 and row_3.
                int rowCount = speedArray.Length;
                List<string[]> lstRows= new List<string[]>();
                // A speed list with a single entry takes the else branch. That builds a one-cell
                // table holding only the corner label, so VelocityDepthHazardTable gets empty
                // arrays and its GetHazard throws the table-empty error.
                if (rowCount > 1)
                {
                    for (int i = 0; i < rowCount; i++)
                    {
                        string rowstr = String.Empty;
                        rowstr = PfsReadParam<string>(pfsTabular, string.Format("row_{0}",i+1), 1, 1, rowstr);
                        lstRows.Add(rowstr.Split(','));
                    }
                    HazardData = _BuildHazardData(depthArray, speedArray, lstRows);
                }else
                {
                    HazardData = new DataTable();
                    HazardData.Columns.Add();
                    DataRow row = HazardData.NewRow();
                    row[0] = "Speed/depth";
                    HazardData.Rows.Add(row);
                }
                #endregion
                #endregion
            }
            #endregion

            #region italy method
            if (ComputationMethod == HazardComputationMethod.Italy)
            {
                IntPtr pfsItaly = PfsGetSection(pfsData, "Italy_Method", 1);
                // The last argument here is 0, whereas most reads pass the current value.
                Fac = PfsReadParam<float>(pfsItaly, "Fac", 1, 1, 0);
            }
            #endregion

            #region TabularVxH method
            if(ComputationMethod == HazardComputationMethod.TabularVxH)
            {
                IntPtr pfsTabular = PfsGetSection(pfsData, "TabularVxH", 1);

                #region 1. Get the VxH header
                string coefstr = String.Empty;
                coefstr = PfsReadParam<string>(pfsTabular, "VxH", 1, 1, coefstr);
                string[] coefArray = coefstr.Split(',');
                #endregion

                #region 2. Get option hazard string
                string hazardstr = String.Empty;
                hazardstr = PfsReadParam<string>(pfsTabular, "Hazard", 1, 1, hazardstr);
                string[] hazardArray = hazardstr.Split(',');

                // The VxH bounds and the hazard values become two rows of one table and are paired
                // by position.
                HazardData = _BuildHxVHazardData(coefArray, hazardArray);
                #endregion
            }          
            #endregion

            #region UK_Method 1 or 2
            if (this.ComputationMethod == HazardComputationMethod.UK1 || this.ComputationMethod == HazardComputationMethod.UK2)
            {
                #region UK Method parameters
                IntPtr pfsMethod = PfsGetSection(pfsData, "UK_Method", 1);

                #region multi-selectabe option
                // Unlike the Fac read, this read passes .5f as its last argument.
                UK_n_value = PfsReadParam<float>(pfsMethod, "n", 1, 1, .5f);

                #region LandUse
                string str = string.Empty;
                str = PfsReadParam<string>(pfsMethod, "LandUse", 1, 1, str);
              
                // These comparisons are case-sensitive and exact. Any other text, Urban included,
                // leaves DominantLandUse unchanged, and it starts as Urban.
                if (String.Compare(str, "Pasture/Arable") == 0)
                    DominantLandUse = LandUse.Pasture;
                if (String.Compare(str, "Woodland") == 0)
                    DominantLandUse = LandUse.Woodland;                    
                #endregion

                #endregion

                #endregion
            }
            #endregion

            #region Thresholds                  
            // Thresholds are read whatever the method. Each call writes only its own row, so the
            // four calls do not affect each other.
            IntPtr pfsThresholds = PfsGetSection(pfsData, "Thresholds", 1);

            _ReadThresholds(pfsThresholds, "Hazard");
            _ReadThresholds(pfsThresholds, "Velocity");
            _ReadThresholds(pfsThresholds, "Depth");
            _ReadThresholds(pfsThresholds, "Surface");
            #endregion
           
            #endregion


            #region read output section
            IntPtr pfsOutput = PfsGetSection(pfsHandle, "Output",1);

            #region selections
            // Each call clears its own row of _selectedAnalysis and then refills it from its key.
            _ReadSelection(pfsOutput, "Output_Hazard");
            _ReadSelection(pfsOutput, "Output_Velocity");
            _ReadSelection(pfsOutput, "Output_Depth");
            _ReadSelection(pfsOutput, "Output_Surface");
            #endregion

            // OutputFile is read last, with its current value as the last argument.
            OutputFile = PfsReadFilename(pfsOutput, "File_Name", 1, 1, OutputFile);
            #endregion
        }


        #region private methods
        /// <summary>
        /// Maps the four output key names to rows of _selectedAnalysis. Matching is case-sensitive,
        /// and any other name gives -1.
        /// </summary>
        private int _AnalysisIndex(string analysisName)
        {
            if (String.Compare(analysisName, "Output_Hazard") == 0)
                return 0;
            if (String.Compare(analysisName, "Output_Velocity") == 0)
                return 1;
            if (String.Compare(analysisName, "Output_Depth") == 0)
                return 2;
            if (String.Compare(analysisName, "Output_Surface") == 0)
                return 3;
            return -1;
        }

        /// <summary>
        /// Same mapping as _AnalysisIndex, but for the bare names used in threshold keys, e.g.
        /// "Depth" gives 2.
        /// </summary>
        private int _ThresholdsIndex(string analysisName)
        {
            if (String.Compare(analysisName, "Hazard") == 0)
                return 0;
            if (String.Compare(analysisName, "Velocity") == 0)
                return 1;
            if (String.Compare(analysisName, "Depth") == 0)
                return 2;
            if (String.Compare(analysisName, "Surface") == 0)
                return 3;
            return -1;
        }

        private void _ReadThresholds(IntPtr pfsTabular, string analysisName)
        {
            //first index of this._thresholds
            int index = _ThresholdsIndex(analysisName);
            // The chain starts at 0.00001. Each later read passes the value just read as its last
            // argument, so peak gets start's result and duration gets peak's.
            float v = 0.00001f;
            v = PfsReadParam<float>(pfsTabular, string.Format("{0}_start", analysisName), 1, 1, v);  
            // For example, Hazard maps to row 0, so Hazard_start, Hazard_peak and Hazard_duration
            // fill [0,0], [0,1] and [0,2].
            _thresholds[index, 0] = v;

            v = PfsReadParam<float>(pfsTabular, string.Format("{0}_peak", analysisName), 1, 1, v);
            _thresholds[index, 1] = v;

            v = PfsReadParam<float>(pfsTabular, string.Format("{0}_duration", analysisName), 1, 1, v);
            _thresholds[index, 2] = v;

        }

        private void _ReadSelection(IntPtr pfsTabular, string analysisName)
        {
            string str = String.Empty;
            int index = _AnalysisIndex(analysisName);
            //clear to 0 first
            for (int i = 0; i < 6; i++)
                _selectedAnalysis[index, i] = false;

            // These are substring tests, so separators and order don't matter; for example,
            // "Max,Duration" sets columns 2 and 5 and leaves the rest false.
            str = PfsReadParam<string>(pfsTabular, analysisName, 1, 1, str);
            if(str.IndexOf("Dynamic")>=0)
                _selectedAnalysis[index, 0] = true; //only dynamic need to computate)
            if (str.IndexOf("Min")>=0)
                _selectedAnalysis[index, 1] = true;
            if (str.IndexOf("Max") >= 0)
                _selectedAnalysis[index, 2] = true;
            if (str.IndexOf("TimeToPeak") >= 0)
                _selectedAnalysis[index, 3] = true;
            if (str.IndexOf("TimeToStart") >= 0)
                _selectedAnalysis[index, 4] = true;                    
            if (str.IndexOf("Duration") >= 0)
                _selectedAnalysis[index, 5] = true;

        }

        private DataTable _BuildHxVHazardData(string[] coef, string[] hazard)
        {
            // One column per VxH entry. Row 0 holds the parsed bounds and row 1 the hazards, both
            // as double. Entries that don't parse stay DBNull, and VelocityDepthHazardTable later
            // turns those into NaN.
            DataTable mydata = new DataTable();
            for (int i = 0; i < coef.Length; i++)
            {
                mydata.Columns.Add();
            }
            DataRow row = mydata.NewRow();
            double d = 0;
            for (int i = 0; i < coef.Length; i++)
            {
                if (double.TryParse(coef[i], NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                {
                    row[i] = d;
                }
            }            
            mydata.Rows.Add(row);
            DataRow rowH = mydata.NewRow();
            for (int i = 0; i < hazard.Length; i++)
            {
                if (double.TryParse(hazard[i], NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                {
                    rowH[i] = d;
                }
            }
            mydata.Rows.Add(rowH);
            return mydata;
        }

        private DataTable _BuildHazardData(string[] depth, string[] speed, List<string[]> lstRows)
        {
            // Column 0 holds speeds and the following columns hold depths, hence one more column
            // than there are depth entries.
            DataTable mydata = new DataTable();
            double d = 0;
            for (int i = 0; i <= depth.Length; i++)
            {
                mydata.Columns.Add();                
            }
            DataRow row = mydata.NewRow();
            for (int i = 0; i < depth.Length; i++)
            {
                if (double.TryParse(depth[i], NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                {
                    // Depths shift right by one column. Row 0, column 0 stays empty until the
                    // corner label is written at the end.
                    row[i + 1] = d;
                }
            }
            mydata.Rows.Add(row);

            //speed at row first
            for (int i = 0; i < speed.Length; i++)
            {
                DataRow r = mydata.NewRow();
                if (double.TryParse(speed[i], NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                {
                    // Speeds and cells are checked as numbers but stored as their original
                    // strings; VelocityDepthHazardTable parses them again with the same culture.
                    // Entries that don't parse stay DBNull.
                    r[0] = speed[i];
                }
                // ReadData adds one entry to lstRows per speed, so lstRows[i] belongs to speed[i].
                string[] rowArray = lstRows[i];
                for (int j = 0; j < rowArray.Length; j++)
                {
                    if (double.TryParse(rowArray[j], NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {
                        r[j+1] = rowArray[j];
                    }
                }
                mydata.Rows.Add(r);
            }
            // The corner label marks the layout that VelocityDepthHazardTable expects: depths
            // across row 0 and speeds down column 0.
            mydata.Rows[0][0] = "Speed/depth";
            return mydata;

        }
        #endregion
    }
}
