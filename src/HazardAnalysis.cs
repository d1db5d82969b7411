/*
 * Reads a flood simulation result, either a dfs2 grid or a dfsu mesh, and turns it into hazard
 * maps. The constructor builds one shared HazardComputationFormula and four VariableForAnalysis
 * accumulators (hazard, velocity, depth, surface), each set up from its own row of the
 * configuration's SelectedAnalysis and Thresholds arrays. Each Execute method follows the same
 * order. It locates the input items with _SetIndexes, then builds two output files whose item
 * numbers are assigned by the _Make*Items helpers. It feeds every time step to the accumulators
 * and writes per-step values to a "_dynamic" file. After the loop it writes max, min, time to
 * peak, time to start and duration to the configured output file. Both Execute methods catch and
 * log errors instead of throwing them.
 */
using System;
using LANNOLOR.Generic.MikeZero.DFS;
using LANNOLOR.Generic.MikeZero;
using LANNOLOR.Generic.MikeZero.DFS.dfs123;
using LANNOLOR.Generic.MikeZero.DFS.dfsu;
using LANNOLOR.HazardMapping.Engine.Properties;

namespace LANNOLOR.HazardMapping.Engine
{
    /// <summary>
    /// Holds per-run state, so each instance serves one configuration; the item indexes found by
    /// _SetIndexes stay in the fields after a run.
    /// </summary>
    internal class HazardAnalysis
    {
        /// <summary>
        /// Zero-based positions into the input's ItemInfo list, with -1 meaning the item was not
        /// found; the read calls add one because they take item numbers that start at 1.
        /// </summary>
        private int _velocityIndex = -1;
        private int _waterDepthIndex = -1;
        private int _surfaceElevationIndex = -1;
        private int _velocityUIndex = -1;
        private int _velocityVIndex = -1;
        private float _uK_n = 0.5f;
        private LandUse _dominantLandUse = LandUse.Urban;
        private float _fac = 1;
        private ToolInputPfsFile _pfsConfigurationFile;
        /// <summary>
        /// Built only for the Tabular and TabularVxH methods; for any other method it stays null
        /// and is passed to the formula as null.
        /// </summary>
        private VelocityDepthHazardTable _velocityDepthHazardTable;
        /// <summary>
        /// Each accumulator keeps its own running statistics and current-step values; their order
        /// in the configuration arrays is 0 hazard, 1 velocity, 2 depth, 3 surface.
        /// </summary>
        private VariableForAnalysis hazard;
        private VariableForAnalysis velocity;
        private VariableForAnalysis depth;
        private VariableForAnalysis surface;
        private HazardComputationMethod _hazardMethod;

        /// <summary>
        /// One formula instance is shared by all four accumulators, so its settings apply to each
        /// of them.
        /// </summary>
        private HazardComputationFormula _hazardFormula;

        public float Fac
        {
            get { return _fac; }
            set { _fac = value; }
        }

        public LandUse DominantLandUse
        {
            get { return _dominantLandUse; }
            set { _dominantLandUse = value; }
        }

        /// <summary>Gets or sets the hazard computation method.</summary>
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

        /// <summary>
        /// Copies the hazard settings from the configuration into the formula before the
        /// accumulators are created with it, so the accumulators receive a fully configured
        /// formula.
        /// </summary>
        public HazardAnalysis(ToolInputPfsFile inputFile)
        {
            _pfsConfigurationFile = inputFile;
            // The two tabular methods read the same HazardData but build the table with different
            // table types.
            if (_pfsConfigurationFile.ComputationMethod == HazardComputationMethod.Tabular)
                _velocityDepthHazardTable = new VelocityDepthHazardTable(_pfsConfigurationFile.HazardData,
                                                                         VelocityDepthTableType.VelocityDepthHazard);
            if (_pfsConfigurationFile.ComputationMethod == HazardComputationMethod.TabularVxH)
                _velocityDepthHazardTable = new VelocityDepthHazardTable(_pfsConfigurationFile.HazardData,
                                                                         VelocityDepthTableType. MultiplyHazardIntervals);

            // The formula receives the method once through its constructor and again through its
            // HazardMethod property, both from the same configuration value.
            HazardMethod = _pfsConfigurationFile.ComputationMethod;
            _hazardFormula = new HazardComputationFormula(HazardMethod, _velocityDepthHazardTable);
            _hazardFormula.DominantLandUse = _pfsConfigurationFile.DominantLandUse;
            _hazardFormula.UK_n = _pfsConfigurationFile.UK_n_value;
            _hazardFormula.Fac = _pfsConfigurationFile.Fac;
            _hazardFormula.HazardMethod = HazardMethod;
            // Columns 0 to 5 of a SelectedAnalysis row go to the VariableForAnalysis constructor
            // in order; in Thresholds, column 0 is the start threshold, 1 the peak and 2 the
            // duration.
            hazard = new VariableForAnalysis(_pfsConfigurationFile.SelectedAnalysis[0, 0], _pfsConfigurationFile.SelectedAnalysis[0, 1], _pfsConfigurationFile.SelectedAnalysis[0, 2], _pfsConfigurationFile.SelectedAnalysis[0, 3], _pfsConfigurationFile.SelectedAnalysis[0, 4], _pfsConfigurationFile.SelectedAnalysis[0, 5], _hazardFormula);
            hazard.PeakThreshold = _pfsConfigurationFile.Thresholds[0, 1];
            hazard.StartThreshold = _pfsConfigurationFile.Thresholds[0, 0];
            hazard.DurationThreshold = _pfsConfigurationFile.Thresholds[0, 2];
            velocity = new VariableForAnalysis(_pfsConfigurationFile.SelectedAnalysis[1, 0], _pfsConfigurationFile.SelectedAnalysis[1, 1], _pfsConfigurationFile.SelectedAnalysis[1, 2], _pfsConfigurationFile.SelectedAnalysis[1, 3], _pfsConfigurationFile.SelectedAnalysis[1, 4], _pfsConfigurationFile.SelectedAnalysis[1, 5], _hazardFormula);
            velocity.PeakThreshold = _pfsConfigurationFile.Thresholds[1, 1];
            velocity.StartThreshold = _pfsConfigurationFile.Thresholds[1, 0];
            velocity.DurationThreshold = _pfsConfigurationFile.Thresholds[1, 2];
            depth = new VariableForAnalysis(_pfsConfigurationFile.SelectedAnalysis[2, 0], _pfsConfigurationFile.SelectedAnalysis[2, 1], _pfsConfigurationFile.SelectedAnalysis[2, 2], _pfsConfigurationFile.SelectedAnalysis[2, 3], _pfsConfigurationFile.SelectedAnalysis[2, 4], _pfsConfigurationFile.SelectedAnalysis[2, 5], _hazardFormula);
            depth.PeakThreshold = _pfsConfigurationFile.Thresholds[2, 1];
            depth.StartThreshold = _pfsConfigurationFile.Thresholds[2, 0];
            depth.DurationThreshold = _pfsConfigurationFile.Thresholds[2, 2];
            surface = new VariableForAnalysis(_pfsConfigurationFile.SelectedAnalysis[3, 0], _pfsConfigurationFile.SelectedAnalysis[3, 1], _pfsConfigurationFile.SelectedAnalysis[3, 2], _pfsConfigurationFile.SelectedAnalysis[3, 3], _pfsConfigurationFile.SelectedAnalysis[3, 4], _pfsConfigurationFile.SelectedAnalysis[3, 5], _hazardFormula);
            surface.PeakThreshold = _pfsConfigurationFile.Thresholds[3, 1];
            surface.StartThreshold = _pfsConfigurationFile.Thresholds[3, 0];
            surface.DurationThreshold = _pfsConfigurationFile.Thresholds[3, 2];
            // These names become output item names; the static item helpers append suffixes such
            // as " Max", giving for example "Hazard Max".
            hazard.Name = "Hazard";
            velocity.Name = "Velocity";
            depth.Name = "Depth";
            surface.Name = "Surface";
        }
        /// <summary>
        /// Processes a dfs2 grid result; unlike the dfsu path, it accepts speed either as one item
        /// or as U and V components.
        /// </summary>
        public void ExecuteDFS2Analysis()
        {
            try
            {
                //Read the input file
                IDfsParameters inputFileParameters = DfsFileFactory.CreateDefaultParameters();
                inputFileParameters.EnablePlugin = true;
                IDfs2File input = DfsFileFactory.Dfs2FileOpen(_pfsConfigurationFile.ResultFile, inputFileParameters);
                Dfs2File dynamicOutput = null;
                Dfs2File staticOutput = null;
                // Must run before any read, because every read and quantity lookup below uses the
                // indexes it sets.
                _SetIndexes(input);
                if (_waterDepthIndex < 0)
                    throw new Exception(Resources.Error_water_depth);
                // Reading step 0 creates the data objects; the time loop passes these same objects
                // back to ReadItemTimeStep to load each later step.
                IDfsItemData waterDepth = input.ReadItemTimeStep(_waterDepthIndex + 1, 0);
                IDfsItemData velocities = null;
                IDfsItemData velocitiesU = null;
                IDfsItemData velocitiesV = null;
                // A combined flow-velocity item takes priority; without it the U and V components
                // are read and combined into a speed each step.
                if (_velocityIndex >= 0)
                    velocities = input.ReadItemTimeStep(_velocityIndex + 1, 0);
                else
                {
                    velocitiesU = input.ReadItemTimeStep(_velocityUIndex + 1, 0);
                    velocitiesV = input.ReadItemTimeStep(_velocityVIndex + 1, 0);
                }
                // Fails when there is neither a speed item nor both components.
                if(_velocityIndex < 0 && (_velocityUIndex < 0 || _velocityVIndex < 0))
                    throw new Exception(Resources.Error_velocity);

                IDfsItemData surfaceElevations = null;
                if (surface.IsProcessed)
                    surfaceElevations = input.ReadItemTimeStep(_surfaceElevationIndex + 1, 0);
                // The input's first static item is copied into both output files under the name
                // "Static item".
                IDfsStaticItem staticItem = input.ReadStaticItemNext() as IDfsStaticItem;
                DfsFactory factory = new DfsFactory();
                // All four accumulators use the number of values in the depth item as their data
                // size and share the input's delete value as their no-value marker.
                hazard.DataSize = waterDepth.Data.Length;
                hazard.NoValue = input.FileInfo.DeleteValueFloat;
                velocity.NoValue = input.FileInfo.DeleteValueFloat;
                surface.NoValue = input.FileInfo.DeleteValueFloat;
                depth.NoValue = input.FileInfo.DeleteValueFloat;
                velocity.DataSize = waterDepth.Data.Length;
                depth.DataSize = waterDepth.Data.Length;
                surface.DataSize = waterDepth.Data.Length;
                // Without a combined speed item, the computed speed is labelled with the U
                // component's quantity.
                if (_velocityIndex < 0)
                    velocity.VariableEumQuantity = (input.ItemInfo[_velocityUIndex] as IDfsSimpleItemInfo).Quantity;
                else
                    velocity.VariableEumQuantity = (input.ItemInfo[_velocityIndex] as IDfsSimpleItemInfo).Quantity;
                if (surface.IsProcessed)
                    surface.VariableEumQuantity = (input.ItemInfo[_surfaceElevationIndex] as IDfsSimpleItemInfo).Quantity;
                depth.VariableEumQuantity = (input.ItemInfo[_waterDepthIndex] as IDfsSimpleItemInfo).Quantity;
                // The dynamic file mirrors the input's projection, time axis and spatial axis, so
                // every output step lines up with an input step.
                Dfs2Builder builder = Dfs2Builder.Create("Hazardmaps Dynamic", "FloodTool", 0);
                builder.SetDataType(1);
                builder.DeleteValueFloat = input.FileInfo.DeleteValueFloat;
                builder.SetGeographicalProjection(input.FileInfo.Projection);
                builder.SetTemporalAxis(input.FileInfo.TimeAxis);
                builder.SetSpatialAxis(input.SpatialAxis);
                builder.DeleteValueFloat = input.FileInfo.DeleteValueFloat;
                // Item numbers start at 1, and each call records the current number on the
                // variable, adding an item only when ProcessDynamic is set. Example: if only
                // hazard and depth are dynamic, hazard gets 1, velocity is given 2 but adds
                // nothing, depth gets 2, surface 3, and lastIndex ends at 3.
                int lastIndex = 1;
                lastIndex = _MakeDynamicItems(builder, lastIndex, hazard);
                lastIndex = _MakeDynamicItems(builder, lastIndex, velocity);
                lastIndex = _MakeDynamicItems(builder, lastIndex, depth);
                lastIndex = _MakeDynamicItems(builder, lastIndex, surface);
                // Inserts "_dynamic" before the extension, e.g. "out/map.dfs2" becomes
                // "out/map_dynamic.dfs2" in the same folder.
                string outputFileName = System.IO.Path.GetFileNameWithoutExtension(_pfsConfigurationFile.OutputFile);
                string outputFilePath = System.IO.Path.GetDirectoryName(_pfsConfigurationFile.OutputFile);
                outputFileName = System.IO.Path.Combine(outputFilePath, outputFileName + "_dynamic" + System.IO.Path.GetExtension(_pfsConfigurationFile.OutputFile));
                // If no item was added, dynamicOutput stays null and every dynamic write below is
                // skipped.
                if (lastIndex > 1)
                {
                    builder.CreateFile(outputFileName);
                    builder.AddStaticItem("Static item", eumQuantity.UnDefined, staticItem.Data);
                    dynamicOutput = builder.GetFile() as Dfs2File;
                }
                // The statistics file has one time value, at the input's first date with a zero
                // step, because each statistic is a single map.
                Dfs2Builder builder2 = Dfs2Builder.Create("Hazardmaps Static", "FloodTool", 0);
                builder2.SetDataType(1);
                builder2.SetGeographicalProjection(input.FileInfo.Projection);
                builder2.SetTemporalAxis(factory.CreateTemporalEqCalendarAxis(eumUnit.eumUsec, input.FileInfo.TimeAxis.GetDateTimes()[0], 0, 0));
                builder2.SetSpatialAxis(input.SpatialAxis);
                builder2.DeleteValueFloat = input.FileInfo.DeleteValueFloat;
                // Works like the dynamic numbering above but counts statistic items;
                // FirstStaticItemIndex on each variable tells _WriteStaticData where its items
                // begin.
                int firstIndex = 1;
                firstIndex = _MakeStaticItems(builder2, firstIndex, hazard);
                firstIndex = _MakeStaticItems(builder2, firstIndex, velocity);
                firstIndex = _MakeStaticItems(builder2, firstIndex, depth);
                firstIndex = _MakeStaticItems(builder2, firstIndex, surface);
                if (firstIndex > 1)
                {
                    builder2.CreateFile(_pfsConfigurationFile.OutputFile);
                    builder2.AddStaticItem("Static item", eumQuantity.UnDefined, staticItem.Data);
                    staticOutput = builder2.GetFile() as Dfs2File;
                }

                // RANGE reports the number of steps and PROGRE the 1-based number of the step
                // being processed.
                SingletonLogger.Instance.Info("MESSAG Hazard Mapping engine started.");
                SingletonLogger.Instance.Info(String.Format("RANGE {0}", input.FileInfo.TimeAxis.NumberOfTimeSteps));
                // Each step's weight in hours is half the span to its neighbours. Example: steps
                // at 0, 1 and 3 h give 0.5, (3-0)/2 = 1.5 and (3-1)/2 = 1, which add up to the
                // full 3 h span. With a single step the weight stays 1.
                double timeStepDuration = 1; // time in hours
                DateTime[] dateTimes = input.FileInfo.TimeAxis.GetDateTimes();
                for (int i = 0; i < input.FileInfo.TimeAxis.NumberOfTimeSteps; i++)
                {
                    // Elapsed hours since the first step, passed to the accumulators for
                    // time-to-peak and time-to-start values.
                    float time = (float)((dateTimes[i]).Subtract(dateTimes[0])).TotalHours;
                    if (i == 0)
                    {
                        if (input.FileInfo.TimeAxis.NumberOfTimeSteps > 1)
                            timeStepDuration = dateTimes[1].Subtract(dateTimes[0]).TotalHours / 2;
                    }
                    else if (i == input.FileInfo.TimeAxis.NumberOfTimeSteps - 1)
                    {
                        //last time step
                        if (input.FileInfo.TimeAxis.NumberOfTimeSteps > 1)
                            timeStepDuration = dateTimes[input.FileInfo.TimeAxis.NumberOfTimeSteps - 1]
                                .Subtract(dateTimes[input.FileInfo.TimeAxis.NumberOfTimeSteps - 2]).TotalHours / 2;
                    }
                    else
                    {
                        if (input.FileInfo.TimeAxis.NumberOfTimeSteps > 1)
                            timeStepDuration = dateTimes[i + 1].Subtract(dateTimes[i - 1]).TotalHours / 2;
                    }
                    // Refills the data objects created before the loop with step i.
                    input.ReadItemTimeStep(waterDepth, i);
                    if (velocities != null)
                        input.ReadItemTimeStep(velocities, i);
                    else if (velocitiesU != null && velocitiesU != null)
                    {
                        input.ReadItemTimeStep(velocitiesU, i);
                        input.ReadItemTimeStep(velocitiesV, i);
                    }
                    if (surface.IsProcessed)
                        input.ReadItemTimeStep(surfaceElevations, i);
                    SingletonLogger.Instance.Info(String.Format("PROGRE {0}", i + 1));
                    // Builds a fresh speed array for this step. It copies the combined item, or
                    // takes the magnitude of U and V: U = 3 and V = 4 give 5. Where either
                    // component holds the delete value, the result is the no-value marker.
                    float[] Velocitiesdata = new float[waterDepth.Data.Length];
                    if (velocities != null)
                    {
                        for (int j = 0; j < velocities.Data.Length; j++)
                            Velocitiesdata[j] = Convert.ToSingle(velocities.Data.GetValue(j));
                    }
                    else if (velocitiesU != null && velocitiesU != null)
                    {
                        for (int j = 0; j < velocitiesU.Data.Length; j++)
                        {
                            if (Convert.ToSingle(velocitiesU.Data.GetValue(j)) == input.FileInfo.DeleteValueFloat ||
                                Convert.ToSingle(velocitiesV.Data.GetValue(j)) == input.FileInfo.DeleteValueFloat)
                                Velocitiesdata[j] = velocity.NoValue;
                            else
                                Velocitiesdata[j] = Convert.ToSingle(Math.Sqrt(Math.Pow(Convert.ToDouble(velocitiesU.Data.GetValue(j)), 2) +
                                         Math.Pow(Convert.ToDouble(velocitiesV.Data.GetValue(j)), 2)));
                        }
                    }
                    // Hazard is the only accumulator that takes two inputs, depth and speed.
                    if (hazard.IsProcessed)
                    {
                        SingletonLogger.Instance.Info(String.Format("MESSAG Start to generate hazard map for timestep: {0}", i));
                        hazard.ProcessHazardStep((float[])waterDepth.Data, Velocitiesdata, time, timeStepDuration);
                    }
                    if (velocity.IsProcessed)
                    {
                        SingletonLogger.Instance.Info(String.Format("MESSAG Start to generate velocity map for timestep: {0}", i));
                        velocity.ProcessStep(Velocitiesdata, time, timeStepDuration);
                    }
                    if (surface.IsProcessed)
                    {
                        SingletonLogger.Instance.Info(String.Format("MESSAG Start to generate surface map for timestep: {0}", i));
                        surface.ProcessStep((float[])surfaceElevations.Data, time, timeStepDuration);
                    }
                    if (depth.IsProcessed)
                    {
                        SingletonLogger.Instance.Info(String.Format("MESSAG Start to generate hazard map for timestep: {0}", i));
                        depth.ProcessStep((float[])waterDepth.Data, time, timeStepDuration);
                    }
                    // The time value written for every item is the one carried by the depth data
                    // for this step.
                    if (dynamicOutput != null)
                    {
                        if (hazard.IsProcessed)
                            _WriteDynamicData(dynamicOutput, hazard, i, (float)waterDepth.Time);
                        if (velocity.IsProcessed)
                            _WriteDynamicData(dynamicOutput, velocity, i, (float)waterDepth.Time);
                        if (depth.IsProcessed)
                            _WriteDynamicData(dynamicOutput, depth, i, (float)waterDepth.Time);
                        if (surface.IsProcessed)
                            _WriteDynamicData(dynamicOutput, surface, i, (float)waterDepth.Time);
                    }
                }
                SingletonLogger.Instance.Info("MESSAG Hazard Mapping engine finish.");
                // Statistics are written once, after every step has been accumulated.
                if (staticOutput != null)
                {
                    if (hazard.IsProcessed)
                        _WriteStaticData(staticOutput, hazard);
                    if (velocity.IsProcessed)
                        _WriteStaticData(staticOutput, velocity);
                    if (depth.IsProcessed)
                        _WriteStaticData(staticOutput, depth);
                    if (surface.IsProcessed)
                        _WriteStaticData(staticOutput, surface);
                }
                input.Close();
                if (dynamicOutput != null) dynamicOutput.Close();
                if (staticOutput != null) staticOutput.Close();
            }
            catch (Exception exception)
            {
                // Logs the message under the MESSAG prefix and returns normally, so the caller is
                // not told the run failed.
                SingletonLogger.Instance.Info("MESSAG Input file load error: " + exception.Message);
            }
        }
        /// <summary>
        /// Processes a dfsu mesh result. It checks only the items that the selected analyses need,
        /// and when one is missing it logs an error and returns without writing output.
        /// </summary>
        public void ExecuteDFSuAnalysis()
        {
            try
            {
                //Read the input file
                DfsuFile input = DfsFileFactory.DfsuFileOpen(_pfsConfigurationFile.ResultFile);
                _SetIndexes(input);
                if (hazard.IsProcessed || depth.IsProcessed)
                {
                    if (_waterDepthIndex < 0)
                    {
                        SingletonLogger.Instance.Error("ERROR - Input file did not obtain depth");
                        return;
                    }
                }
                if (hazard.IsProcessed || velocity.IsProcessed)
                {
                    if (_velocityIndex < 0)
                    {
                        SingletonLogger.Instance.Error("ERROR - Input file did not obtain curent speed");
                        return;
                    }
                }
                if (surface.IsProcessed)
                {
                    if (_surfaceElevationIndex < 0)
                    {
                        SingletonLogger.Instance.Error("ERROR - Input file did not obtain surface elevation");
                        return;
                    }
                }
                IDfsItemData waterDepth = null;
                // Depth is also read when it exists but is not needed; the loop refreshes it only
                // when hazard or depth is processed.
                if (hazard.IsProcessed || depth.IsProcessed || _waterDepthIndex >= 0)
                    waterDepth = input.ReadItemTimeStep(_waterDepthIndex + 1, 0);
                IDfsItemData velocities = null;
                if (hazard.IsProcessed || velocity.IsProcessed)
                    velocities = input.ReadItemTimeStep(_velocityIndex + 1, 0);
                IDfsItemData surfaceElevations = null;
                if (surface.IsProcessed)
                    surfaceElevations = input.ReadItemTimeStep(_surfaceElevationIndex + 1, 0);

                // Every accumulator holds one value per mesh element.
                hazard.DataSize = input.NumberOfElements;
                surface.DataSize = input.NumberOfElements;
                velocity.DataSize = input.NumberOfElements;
                velocity.NoValue = input.DeleteValueFloat;
                depth.NoValue = input.DeleteValueFloat;
                surface.NoValue = input.DeleteValueFloat;
                hazard.NoValue = input.DeleteValueFloat;
                depth.DataSize = input.NumberOfElements;
                if (hazard.IsProcessed || velocity.IsProcessed)
                    velocity.VariableEumQuantity = (input.ItemInfo[_velocityIndex] as IDfsSimpleItemInfo).Quantity;
                if (surface.IsProcessed)
                    surface.VariableEumQuantity = (input.ItemInfo[_surfaceElevationIndex] as IDfsSimpleItemInfo).Quantity;
                if (hazard.IsProcessed || depth.IsProcessed || _waterDepthIndex >= 0)
                    depth.VariableEumQuantity = (input.ItemInfo[_waterDepthIndex] as IDfsSimpleItemInfo).Quantity;

                // Both output files copy the input's mesh (elements, nodes and projection) and its
                // time settings, so element j in the output matches element j in the input.
                DfsuBuilder builder = DfsuBuilder.Create(DfsuFileType.Dfsu2D);
                builder.SetProjection(input.Projection);
                builder.SetTimeInfo(input.StartDateTime, input.TimeStepInSeconds);
                builder.SetElementIds(input.ElementIds);
                builder.SetElements(input.ElementTable);
                builder.SetNodeIds(input.NodeIds);
                builder.SetNodes(input.X, input.Y, input.Z, input.Code);
                if (input.ZUnit != eumUnit.eumUUnitUndefined)
                    builder.SetZUnit(input.ZUnit);
                int lastIndex = 1;
                lastIndex = _MakeDynamicItems(builder, lastIndex, hazard);
                lastIndex = _MakeDynamicItems(builder, lastIndex, velocity);
                lastIndex = _MakeDynamicItems(builder, lastIndex, depth);
                lastIndex = _MakeDynamicItems(builder, lastIndex, surface);
                string outputFileName = System.IO.Path.GetFileNameWithoutExtension(_pfsConfigurationFile.OutputFile);
                string outputFilePath = System.IO.Path.GetDirectoryName(_pfsConfigurationFile.OutputFile);
                outputFileName = System.IO.Path.Combine(outputFilePath, outputFileName + "_dynamic" + System.IO.Path.GetExtension(_pfsConfigurationFile.OutputFile));
                // Unlike the dfs2 path, the dynamic and static files are created even when they
                // get no items.
                DfsuFile output = builder.CreateFile(outputFileName);

                DfsuBuilder builder2 = DfsuBuilder.Create(DfsuFileType.Dfsu2D);
                builder2.SetProjection(input.Projection);
                builder2.SetTimeInfo(input.StartDateTime, input.TimeStepInSeconds);
                builder2.SetElementIds(input.ElementIds);
                builder2.SetElements(input.ElementTable);
                builder2.SetNodeIds(input.NodeIds);
                builder2.SetNodes(input.X, input.Y, input.Z, input.Code);
                if (input.ZUnit != eumUnit.eumUUnitUndefined)
                    builder2.SetZUnit(input.ZUnit);
                int firstIndex = 1;
                firstIndex = _MakeStaticItems(builder2, firstIndex, hazard);
                firstIndex = _MakeStaticItems(builder2, firstIndex, velocity);
                firstIndex = _MakeStaticItems(builder2, firstIndex, depth);
                firstIndex = _MakeStaticItems(builder2, firstIndex, surface);
                DfsuFile staticOutput = builder2.CreateFile(_pfsConfigurationFile.OutputFile);

                // One fixed weight per step from the file's constant step length, e.g. 3600 s
                // gives 1 hour, instead of the neighbour-based weights used for dfs2.
                double timeStepDuration = input.TimeStepInSeconds / 3600; // time in hours
                DateTime[] dateTimes = DfsuUtil.GetDateTimes(input);
                for (int i = 0; i < input.NumberOfTimeSteps; i++)
                {
                    // Takes the time of the last item processed in this step; if no accumulator is
                    // processed, it stays 0.
                    float time_float = 0;
                    float time = (float)((dateTimes[i]).Subtract(dateTimes[0])).TotalHours;
                    if (hazard.IsProcessed || depth.IsProcessed)
                        input.ReadItemTimeStep(waterDepth, i);
                    if (hazard.IsProcessed || velocity.IsProcessed)
                        input.ReadItemTimeStep(velocities, i);
                    if (surface.IsProcessed)
                        input.ReadItemTimeStep(surfaceElevations, i);
                    if (hazard.IsProcessed)
                    {
                        // The dfsu speed item is passed directly, with no magnitude computation,
                        // since this path reads only a current-speed item.
                        hazard.ProcessHazardStep((float[])waterDepth.Data, (float[])velocities.Data, time, timeStepDuration);
                        time_float = (float)velocities.Time;
                    }
                    if (velocity.IsProcessed)
                    {
                        velocity.ProcessStep((float[])velocities.Data, time, timeStepDuration);
                        time_float = (float)velocities.Time;
                    }
                    if (surface.IsProcessed)
                    {
                        surface.ProcessStep((float[])surfaceElevations.Data, time, timeStepDuration);
                        time_float = (float)surfaceElevations.Time;
                    }
                    if (depth.IsProcessed)
                    {
                        depth.ProcessStep((float[])waterDepth.Data, time, timeStepDuration);
                        time_float = (float)waterDepth.Time;
                    }
                    if (hazard.IsProcessed)
                        _WriteDynamicData(output, hazard, i, time_float);
                    if (velocity.IsProcessed)
                        _WriteDynamicData(output, velocity, i, time_float);
                    if (depth.IsProcessed)
                        _WriteDynamicData(output, depth, i, time_float);
                    if (surface.IsProcessed)
                        _WriteDynamicData(output, surface, i, time_float);
                }
                // Called for all four variables; _WriteStaticData writes only the statistics whose
                // flags are set.
                _WriteStaticData(staticOutput, hazard);
                _WriteStaticData(staticOutput, velocity);
                _WriteStaticData(staticOutput, depth);
                _WriteStaticData(staticOutput, surface);
                input.Close();
                if (output != null) output.Close();
                if (staticOutput != null) staticOutput.Close();
            }
            catch (Exception exception)
            {
                SingletonLogger.Instance.Info("MESSAG Input file load error: " + exception.Message);
            }
        }

        /// <summary>
        /// Records the variable's dynamic item number and adds its item only when ProcessDynamic is
        /// set. It returns the next free number, which the caller passes to the next variable.
        /// </summary>
        private int _MakeDynamicItems(Dfs2Builder builder, int index, VariableForAnalysis variable)
        {
            int lastIndex = index;
            variable.DynamicItemIndex = index;
            if (variable.ProcessDynamic)
            {
                builder.AddDynamicItem(variable.Name, variable.VariableEumQuantity, DfsSimpleType.Float, DataValueType.Instantaneous);
                lastIndex++;
            }
            return lastIndex;
        }
        /// <summary>
        /// Same numbering as the dfs2 overload; the dfsu builder takes only a name and a quantity
        /// for each item.
        /// </summary>
        private int _MakeDynamicItems(DfsuBuilder builder, int index, VariableForAnalysis variable)
        {
            int lastIndex = index;
            variable.DynamicItemIndex = index;
            if (variable.ProcessDynamic)
            {
                builder.AddDynamicItem(variable.Name, variable.VariableEumQuantity);
                lastIndex++;
            }
            return lastIndex;
        }
        /// <summary>
        /// Adds the variable's statistic items in a fixed order: Max, Min, Time to Peak, Time to
        /// Start, Duration. _WriteStaticData writes in the same order starting at
        /// FirstStaticItemIndex, so changing the order in one place breaks the other. Example:
        /// hazard with Max and Duration takes items 1 and 2, and velocity starts at 3.
        /// </summary>
        private int _MakeStaticItems(Dfs2Builder builder, int firstStatic, VariableForAnalysis variable)
        {
            int lastIndex = firstStatic;
            variable.FirstStaticItemIndex = firstStatic;
            if (variable.ProcessMax)
            {
                builder.AddDynamicItem(variable.Name + " Max", variable.VariableEumQuantity, DfsSimpleType.Float, DataValueType.Instantaneous);
                lastIndex++;
            }
            if (variable.ProcessMin)
            {
                builder.AddDynamicItem(variable.Name + " Min", variable.VariableEumQuantity, DfsSimpleType.Float, DataValueType.Instantaneous);
                lastIndex++;
            }
            // The time statistics use a time quantity in hours, matching the hour-based times
            // given to the accumulators.
            eumQuantity seconds = new eumQuantity(eumItem.eumITime, eumUnit.eumUhour);
            if (variable.ProcessTimeToPeak)
            {
                builder.AddDynamicItem(variable.Name + " Time to Peak", seconds, DfsSimpleType.Float, DataValueType.Instantaneous);
                lastIndex++;
            }
            if (variable.ProcessTimeToStart)
            {
                builder.AddDynamicItem(variable.Name + " Time to Start", seconds, DfsSimpleType.Float, DataValueType.Instantaneous);
                lastIndex++;
            }
            if (variable.ProcessDuration)
            {
                builder.AddDynamicItem(variable.Name + " Durationt", seconds, DfsSimpleType.Float, DataValueType.Instantaneous);
                lastIndex++;
            }
            return lastIndex;
        }
        /// <summary>
        /// Dfsu version of the same ordered item layout.
        /// </summary>
        private int _MakeStaticItems(DfsuBuilder builder, int firstStatic, VariableForAnalysis variable)
        {
            int lastIndex = firstStatic;
            variable.FirstStaticItemIndex = firstStatic;
            eumQuantity seconds = new eumQuantity(eumItem.eumITime, eumUnit.eumUhour);
            if (variable.ProcessMax)
            {
                builder.AddDynamicItem(variable.Name + " Max", variable.VariableEumQuantity);
                lastIndex++;
            }
            if (variable.ProcessMin)
            {
                builder.AddDynamicItem(variable.Name + " Min", variable.VariableEumQuantity);
                lastIndex++;
            }
            if (variable.ProcessTimeToPeak)
            {
                builder.AddDynamicItem(variable.Name + " Time to Peak", seconds);
                lastIndex++;
            }
            if (variable.ProcessTimeToStart)
            {
                builder.AddDynamicItem(variable.Name + " Time to Start", seconds);
                lastIndex++;
            }
            if (variable.ProcessDuration)
            {
                builder.AddDynamicItem(variable.Name + " Duration", seconds);
                lastIndex++;
            }
            return lastIndex;
        }
        /// <summary>
        /// First replaces leftover marker values with NoValue: +infinity in MinValue, -infinity in
        /// MaxValue, and NaN in the three time arrays, so cells with no recorded value show as
        /// delete values. It then writes each enabled statistic as step 0 at time 0.
        /// </summary>
        private void _WriteStaticData(IDfsFileIO file, VariableForAnalysis variable)
        {
            int staticIndex = variable.FirstStaticItemIndex;
            for (int j = 0; j < variable.DataSize; j++)
            {
                // Each array is checked for null, so statistics that were never allocated are
                // skipped.
                if (variable.MinValue != null && Single.IsPositiveInfinity(variable.MinValue[j]))
                    variable.MinValue[j] = variable.NoValue;
                if (variable.MaxValue != null && Single.IsNegativeInfinity(variable.MaxValue[j]))
                    variable.MaxValue[j] = variable.NoValue;
                if (variable.TimeToPeak != null && Single.IsNaN(variable.TimeToPeak[j]))
                    variable.TimeToPeak[j] = variable.NoValue;
                if (variable.TimeToStart != null && Single.IsNaN(variable.TimeToStart[j]))
                    variable.TimeToStart[j] = variable.NoValue;
                if (variable.Duration != null && Single.IsNaN(variable.Duration[j]))
                    variable.Duration[j] = variable.NoValue;
            }

            // The item number advances only for statistics that were added, matching how
            // _Make*Items counted them.
            if (variable.ProcessMax)
            {
                file.WriteItemTimeStep(staticIndex, 0, 0, variable.MaxValue);
                staticIndex++;
            }
            if (variable.ProcessMin)
            {
                file.WriteItemTimeStep(staticIndex, 0, 0, variable.MinValue);
                staticIndex++;
            }
            if (variable.ProcessTimeToPeak)
            {
                file.WriteItemTimeStep(staticIndex, 0, 0, variable.TimeToPeak);
                staticIndex++;
            }
            if (variable.ProcessTimeToStart)
            {
                file.WriteItemTimeStep(staticIndex, 0, 0, variable.TimeToStart);
                staticIndex++;
            }
            if (variable.ProcessDuration)
            {
                file.WriteItemTimeStep(staticIndex, 0, 0, variable.Duration);
                staticIndex++;
            }
        }

        /// <summary>
        /// Writes the variable's current-step values at its recorded item number and at the given
        /// step position and time.
        /// </summary>
        private void _WriteDynamicData(IDfsFileIO file, VariableForAnalysis variable, int timeStepPosition, float timeStep)
        {
            int dynamicIndex = variable.DynamicItemIndex;
            if (variable.ProcessDynamic)
            {
                file.WriteItemTimeStep(dynamicIndex, timeStepPosition, timeStep, variable.CurrentValue);
                dynamicIndex++;
            }
        }

        /// <summary>
        /// Scans every item, and a later match overwrites an earlier one. Both surface-elevation
        /// and water-level quantities set the surface index, so the last of them in item order is
        /// used. Indexes that are not found keep their earlier value, which is -1 on a new
        /// instance.
        /// </summary>
        private void _SetIndexes(IDfs2File inputFile)
        {
            for (int i = 0; i < inputFile.ItemInfo.Count; i++)
            {
                if ((inputFile.ItemInfo[i] as IDfsSimpleItemInfo).Quantity.Item == eumItem.eumISurfaceElevation)
                    _surfaceElevationIndex = i;
                if ((inputFile.ItemInfo[i] as IDfsSimpleItemInfo).Quantity.Item == eumItem.eumIFlowVelocity)
                    _velocityIndex = i;
                if ((inputFile.ItemInfo[i] as IDfsSimpleItemInfo).Quantity.Item == eumItem.eumIWaterLevel)
                    _surfaceElevationIndex = i;
                if ((inputFile.ItemInfo[i] as IDfsSimpleItemInfo).Quantity.Item == eumItem.eumIuVelocity)
                    _velocityUIndex = i;
                if ((inputFile.ItemInfo[i] as IDfsSimpleItemInfo).Quantity.Item == eumItem.eumIWaterDepth)
                    _waterDepthIndex = i;
                if ((inputFile.ItemInfo[i] as IDfsSimpleItemInfo).Quantity.Item == eumItem.eumIvVelocity)
                    _velocityVIndex = i;
            }
        }

        /// <summary>
        /// The mesh version looks only for surface elevation, current speed and water depth;
        /// velocity components are not searched for here.
        /// </summary>
        private void _SetIndexes(DfsuFile inputFile)
        {
            for (int i = 0; i < inputFile.ItemInfo.Count; i++)
            {
                if (inputFile.ItemInfo[i].Quantity.Item == eumItem.eumISurfaceElevation)
                    _surfaceElevationIndex = i;
                if (inputFile.ItemInfo[i].Quantity.Item == eumItem.eumICurrentSpeed)
                    _velocityIndex = i;
                if (inputFile.ItemInfo[i].Quantity.Item == eumItem.eumIWaterDepth)
                    _waterDepthIndex = i;
            }
        }
    }
}
