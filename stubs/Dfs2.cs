// Stand-in for the dfs2 (grid) part of the maker's LANNOLOR.Generic.MikeZero library; see Dfs.cs for the file format.
using System.Collections.Generic;

namespace LANNOLOR.Generic.MikeZero.DFS.dfs123
{
    public interface IDfs2File : IDfsFileIO
    {
        IDfsFileInfo FileInfo { get; }
        IList<IDfsSimpleItemInfo> ItemInfo { get; }
        DfsAxisEqD2 SpatialAxis { get; }
        IDfsItemData ReadItemTimeStep(int itemNumber, int timestep);
        bool ReadItemTimeStep(IDfsItemData data, int timestep);
        IDfsStaticItem ReadStaticItemNext();
        void Close();
    }

    public class Dfs2File : IDfs2File
    {
        private readonly DfsContent _content;
        private readonly string _fileName; // where a file made with a builder is written; null for a file opened to read
        private int _nextStaticItem;

        internal Dfs2File(DfsContent content, string fileName)
        {
            _content = content;
            _fileName = fileName;
        }

        public IDfsFileInfo FileInfo
        {
            get { return _content; }
        }

        public IList<IDfsSimpleItemInfo> ItemInfo
        {
            get { return new List<IDfsSimpleItemInfo>(_content.Items); }
        }

        public DfsAxisEqD2 SpatialAxis
        {
            get { return _content.SpatialAxis; }
        }

        public IDfsItemData ReadItemTimeStep(int itemNumber, int timestep)
        {
            return _content.ReadItemTimeStep(itemNumber, timestep);
        }

        public bool ReadItemTimeStep(IDfsItemData data, int timestep)
        {
            return _content.ReadItemTimeStep(data, timestep);
        }

        public IDfsStaticItem ReadStaticItemNext()
        {
            return _nextStaticItem < _content.StaticItems.Count ? _content.StaticItems[_nextStaticItem++] : null;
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

    public class Dfs2Builder
    {
        private readonly DfsContent _content = new DfsContent();
        private Dfs2File _file;

        public static Dfs2Builder Create(string fileTitle, string applicationTitle, int applicationVersion)
        {
            return new Dfs2Builder();
        }

        public float DeleteValueFloat
        {
            get { return _content.DeleteValueFloat; }
            set { _content.DeleteValueFloat = value; }
        }

        public void SetDataType(int dataType)
        {
        }

        public void SetGeographicalProjection(string projection)
        {
            _content.Projection = projection;
        }

        public void SetTemporalAxis(IDfsTemporalAxis timeAxis)
        {
            _content.SetTimeAxis(timeAxis);
        }

        public void SetSpatialAxis(DfsAxisEqD2 spatialAxis)
        {
            _content.SpatialAxis = spatialAxis;
        }

        public void AddDynamicItem(string name, eumQuantity quantity, DfsSimpleType dataType, DataValueType valueType)
        {
            _content.Items.Add(new DfsItemInfo { Name = name, Quantity = quantity });
        }

        /// <summary>ends the header: static items may follow, then the file is written with WriteItemTimeStep and Close</summary>
        public void CreateFile(string fileName)
        {
            _file = new Dfs2File(_content, fileName);
        }

        public void AddStaticItem(string name, eumQuantity quantity, float[] data)
        {
            _content.StaticItems.Add(new DfsItemInfo { Name = name, Quantity = quantity, Data = (float[])data.Clone() });
        }

        public IDfs2File GetFile()
        {
            return _file;
        }
    }
}
