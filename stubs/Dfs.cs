// Stand-in for the DFS part of the maker's LANNOLOR.Generic.MikeZero library, with the members the engine
// calls. A file keeps its header, items, static items and every time step's values in a plain JSON format
// of its own (not the maker's): it is read whole when opened, and a file made with a builder is written
// when it is closed. Item numbers count from 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using LANNOLOR.Generic.MikeZero.DFS.dfs123;
using LANNOLOR.Generic.MikeZero.DFS.dfsu;

namespace LANNOLOR.Generic.MikeZero.DFS
{
    public enum DfsSimpleType
    {
        Float
    }

    public enum DataValueType
    {
        Instantaneous
    }

    public interface IDfsParameters
    {
        bool EnablePlugin { get; set; }
    }

    public interface IDfsSimpleItemInfo
    {
        eumQuantity Quantity { get; }
    }

    public interface IDfsItemData
    {
        float[] Data { get; }
        double Time { get; }
    }

    public interface IDfsStaticItem
    {
        float[] Data { get; }
    }

    public interface IDfsTemporalAxis
    {
        int NumberOfTimeSteps { get; }
        DateTime[] GetDateTimes();
    }

    public interface IDfsFileInfo
    {
        float DeleteValueFloat { get; }
        string Projection { get; }
        IDfsTemporalAxis TimeAxis { get; }
    }

    public interface IDfsFileIO
    {
        void WriteItemTimeStep(int itemNumber, int timestepIndex, double time, float[] data);
    }

    /// <summary>an equidistant grid axis of a dfs2 file: cell counts, origin and cell sizes</summary>
    public class DfsAxisEqD2
    {
        public DfsAxisEqD2(int xCount, int yCount, double x0, double y0, double dx, double dy)
        {
            XCount = xCount;
            YCount = yCount;
            X0 = x0;
            Y0 = y0;
            Dx = dx;
            Dy = dy;
        }

        public int XCount { get; private set; }
        public int YCount { get; private set; }
        public double X0 { get; private set; }
        public double Y0 { get; private set; }
        public double Dx { get; private set; }
        public double Dy { get; private set; }
    }

    public class DfsFactory
    {
        public IDfsTemporalAxis CreateTemporalEqCalendarAxis(eumUnit timeUnit, DateTime startDateTime, double startTimeOffset, double timeStep)
        {
            return new DfsContent { TimeUnit = timeUnit, StartDateTime = startDateTime, StartTimeOffset = startTimeOffset, TimeStep = timeStep };
        }
    }

    public static class DfsFileFactory
    {
        public static IDfsParameters CreateDefaultParameters()
        {
            return new DfsParameters();
        }

        public static IDfs2File Dfs2FileOpen(string fileName, IDfsParameters parameters)
        {
            return new Dfs2File(DfsContent.Read(fileName), null);
        }

        public static DfsuFile DfsuFileOpen(string fileName)
        {
            return new DfsuFile(DfsContent.Read(fileName), null);
        }
    }

    internal class DfsParameters : IDfsParameters
    {
        public bool EnablePlugin { get; set; }
    }

    internal class DfsItemInfo : IDfsSimpleItemInfo, IDfsStaticItem
    {
        public string Name { get; set; }
        public eumQuantity Quantity { get; set; }
        public float[] Data { get; set; } // a static item's values
    }

    internal class DfsItemData : IDfsItemData
    {
        public int ItemNumber { get; set; }
        public float[] Data { get; set; }
        public double Time { get; set; }
    }

    /// <summary>what a file holds; it also serves as the file info and as an equidistant calendar time axis</summary>
    internal class DfsContent : IDfsFileInfo, IDfsTemporalAxis
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

        public float DeleteValueFloat { get; set; } = 1e-35f;
        public string Projection { get; set; }
        public eumUnit TimeUnit { get; set; } = eumUnit.eumUsec;
        public DateTime StartDateTime { get; set; }
        public double StartTimeOffset { get; set; }
        public double TimeStep { get; set; }
        public List<DfsItemInfo> Items { get; set; } = new List<DfsItemInfo>();
        public List<DfsItemInfo> StaticItems { get; set; } = new List<DfsItemInfo>();
        public List<float[][]> Steps { get; set; } = new List<float[][]>(); // [time step][item]: values
        public DfsAxisEqD2 SpatialAxis { get; set; }
        public int[] ElementIds { get; set; }
        public int[][] ElementTable { get; set; }
        public int[] NodeIds { get; set; }
        public double[] X { get; set; }
        public double[] Y { get; set; }
        public float[] Z { get; set; }
        public int[] Code { get; set; }
        public eumUnit ZUnit { get; set; }

        [JsonIgnore]
        public IDfsTemporalAxis TimeAxis
        {
            get { return this; }
        }

        [JsonIgnore]
        public int NumberOfTimeSteps
        {
            get { return Steps.Count; }
        }

        public DateTime[] GetDateTimes()
        {
            DateTime[] dateTimes = new DateTime[Steps.Count];
            for (int i = 0; i < dateTimes.Length; i++)
                dateTimes[i] = StartDateTime.AddSeconds(_Time(i) * (TimeUnit == eumUnit.eumUhour ? 3600 : 1));
            return dateTimes;
        }

        public void SetTimeAxis(IDfsTemporalAxis axis)
        {
            DfsContent source = (DfsContent)axis;
            TimeUnit = source.TimeUnit;
            StartDateTime = source.StartDateTime;
            StartTimeOffset = source.StartTimeOffset;
            TimeStep = source.TimeStep;
        }

        /// <summary>the values of an item at a time step; null where the file has no such item</summary>
        public IDfsItemData ReadItemTimeStep(int itemNumber, int timestep)
        {
            if (itemNumber < 1 || itemNumber > Items.Count)
                return null;
            DfsItemData data = new DfsItemData { ItemNumber = itemNumber, Data = new float[Steps[timestep][itemNumber - 1].Length] };
            ReadItemTimeStep(data, timestep);
            return data;
        }

        public bool ReadItemTimeStep(IDfsItemData data, int timestep)
        {
            DfsItemData itemData = (DfsItemData)data;
            Array.Copy(Steps[timestep][itemData.ItemNumber - 1], itemData.Data, itemData.Data.Length);
            itemData.Time = _Time(timestep);
            return true;
        }

        public void WriteItemTimeStep(int itemNumber, int timestepIndex, float[] data)
        {
            while (Steps.Count <= timestepIndex)
                Steps.Add(new float[Items.Count][]);
            Steps[timestepIndex][itemNumber - 1] = (float[])data.Clone();
        }

        public static DfsContent Read(string fileName)
        {
            return JsonSerializer.Deserialize<DfsContent>(File.ReadAllText(fileName), _options);
        }

        public void Write(string fileName)
        {
            File.WriteAllText(fileName, JsonSerializer.Serialize(this, _options));
        }

        // time of a time step in the axis unit, relative to the start date
        private double _Time(int timestep)
        {
            return StartTimeOffset + timestep * TimeStep;
        }
    }
}
