using System;

namespace LANNOLOR.HazardMapping.Engine
{
    /// <summary>
    /// contain information of result
    /// </summary>
    public class ResultFileInfo
    {
        //file name of result with full path
        public string FileName { get; set; }

        //index of Item in the result that this item will be used in this hazard analysis/evacuation time
        public int Item { get; set; }

        /// <summary>
        /// Defaults to an empty path and item index 0, so a new instance never holds a null
        /// FileName.
        /// </summary>
        public ResultFileInfo()
        {
            FileName = String.Empty;
            Item = 0;
        }
    }
}
