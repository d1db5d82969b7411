// Stand-in for the dfsu (mesh) part of the maker's LANNOLOR.Generic.MikeZero library; see Dfs.cs for the file format.
using System;
using System.Collections.Generic;

namespace LANNOLOR.Generic.MikeZero.DFS.dfsu
{
    public enum DfsuFileType
    {
        Dfsu2D
    }

    public class DfsuFile : IDfsFileIO
    {
        private readonly DfsContent _content;
        private readonly string _fileName; // where a file made with a builder is written; null for a file opened to read

        internal DfsuFile(DfsContent content, string fileName)
        {
            _content = content;
            _fileName = fileName;
        }

        public int NumberOfElements { get { return _content.ElementTable.Length; } }
        public int NumberOfTimeSteps { get { return _content.NumberOfTimeSteps; } }
        public float DeleteValueFloat { get { return _content.DeleteValueFloat; } }
        public IList<IDfsSimpleItemInfo> ItemInfo { get { return new List<IDfsSimpleItemInfo>(_content.Items); } }
        public string Projection { get { return _content.Projection; } }
        public DateTime StartDateTime { get { return _content.StartDateTime; } }
        public double TimeStepInSeconds { get { return _content.TimeStep; } }
        public int[] ElementIds { get { return _content.ElementIds; } }
        public int[][] ElementTable { get { return _content.ElementTable; } }
        public int[] NodeIds { get { return _content.NodeIds; } }
        public double[] X { get { return _content.X; } }
        public double[] Y { get { return _content.Y; } }
        public float[] Z { get { return _content.Z; } }
        public int[] Code { get { return _content.Code; } }
        public eumUnit ZUnit { get { return _content.ZUnit; } }

        internal DfsContent Content { get { return _content; } }

        public IDfsItemData ReadItemTimeStep(int itemNumber, int timestep)
        {
            return _content.ReadItemTimeStep(itemNumber, timestep);
        }

        public bool ReadItemTimeStep(IDfsItemData data, int timestep)
        {
            return _content.ReadItemTimeStep(data, timestep);
        }

        public void WriteItemTimeStep(int itemNumber, int timestepIndex, double time, float[] data)
        {
            _content.WriteItemTimeStep(itemNumber, timestepIndex, data);
        }

        public void Close()
        {
            if (_fileName != null)
                _content.Write(_fileName);
        }
    }

    public class DfsuBuilder
    {
        private readonly DfsContent _content = new DfsContent(); // its time axis is in seconds

        public static DfsuBuilder Create(DfsuFileType fileType)
        {
            return new DfsuBuilder();
        }

        public void SetProjection(string projection)
        {
            _content.Projection = projection;
        }

        public void SetTimeInfo(DateTime startDateTime, double timeStepInSeconds)
        {
            _content.StartDateTime = startDateTime;
            _content.TimeStep = timeStepInSeconds;
        }

        public void SetElementIds(int[] elementIds)
        {
            _content.ElementIds = elementIds;
        }

        public void SetElements(int[][] elementTable)
        {
            _content.ElementTable = elementTable;
        }

        public void SetNodeIds(int[] nodeIds)
        {
            _content.NodeIds = nodeIds;
        }

        public void SetNodes(double[] x, double[] y, float[] z, int[] code)
        {
            _content.X = x;
            _content.Y = y;
            _content.Z = z;
            _content.Code = code;
        }

        public void SetZUnit(eumUnit zUnit)
        {
            _content.ZUnit = zUnit;
        }

        public void AddDynamicItem(string name, eumQuantity quantity)
        {
            _content.Items.Add(new DfsItemInfo { Name = name, Quantity = quantity });
        }

        public DfsuFile CreateFile(string fileName)
        {
            return new DfsuFile(_content, fileName);
        }
    }

    public static class DfsuUtil
    {
        public static DateTime[] GetDateTimes(DfsuFile file)
        {
            return file.Content.GetDateTimes();
        }
    }
}
