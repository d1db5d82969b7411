/*
 * Accumulates per-element statistics of one variable over a run of time steps: running maximum and
 * minimum, time of peak, time of first rise, and total time above a threshold. The constructor
 * fixes which statistics are wanted. The first positive DataSize assignment allocates the arrays
 * those statistics need and seeds them with sentinels. Each step goes through ProcessStep, which
 * converts raw values, or ProcessHazardStep, which derives hazard from depth and velocity; both
 * fill the current array, then update the statistics in place. DataSize must be set before any
 * step call, because the step loops run over the current array.
 */
using System;

namespace LANNOLOR.HazardMapping.Engine
{
    public class VariableForAnalysis
    {
        /// <summary>
        /// Allocated only when max or time-to-peak is requested and seeded with negative infinity,
        /// so the first valid value always replaces it; otherwise it stays null.
        /// </summary>
        private float[] _maxValue;

        public float[] MaxValue
        {
            get { return _maxValue; }
        }
        /// <summary>
        /// Allocated when min, time-to-start or duration is requested and seeded with positive
        /// infinity, which the time-to-start test reads as "no valid value seen yet".
        /// </summary>
        private float[] _minValue;

        public float[] MinValue
        {
            get { return _minValue; }
            
        }
        private float[] _currentValue;

        public float[] CurrentValue
        {
            get { return _currentValue; }
        }
        /// <summary>
        /// NaN until a value first rises above the stored maximum.
        /// </summary>
        private float[] _timeToPeak;

        public float[] TimeToPeak
        {
            get { return _timeToPeak; }
        }
        /// <summary>
        /// NaN until the start condition is met; once set, it is never overwritten.
        /// </summary>
        private float[] _timeToStart;

        public float[] TimeToStart
        {
            get { return _timeToStart; }
        }
        /// <summary>
        /// NaN until a step exceeds DurationThreshold, then the running sum of those steps'
        /// lengths.
        /// </summary>
        private float[] _duration;

        public float[] Duration
        {
            get { return _duration; }
        }

        private bool _processMin = false;

        /// <summary>
        /// True when dynamic, duration, min, max or time-to-peak processing is on; the
        /// time-to-start flag is not part of this test.
        /// </summary>
        public bool IsProcessed
        {
            get { return ProcessDynamic || ProcessDuration || ProcessMin || ProcessMax || ProcessTimeToPeak; }
        }
        private bool _processTimeToPeak = false;
        private bool _processMax = false;
        private bool _processTimeToStart = false;
        private LANNOLOR.Generic.MikeZero.eumQuantity _variableEumQuantity = LANNOLOR.Generic.MikeZero.eumQuantity.UnDefined;
        /// <summary>
        /// These thresholds act as tolerances: a value must beat the stored max or min by more than
        /// them to count as a change.
        /// </summary>
        private float _startThreshold = 1e-06f;
        private float _peakThreshold = 1e-06f;
        private float _durationThreshold = 1e-06f;
        private string _name = "Hazard";
        private HazardComputationFormula _hazardFormula;
        private int _firstStaticItemIndex = -1;
        private bool _processDynamic = true;
        private bool _processDuration = true;
        private int _dynamicItemIndex = -1;
        /// <summary>
        /// Elements equal to this value are skipped by the statistics, and in hazard mode they pass
        /// straight through.
        /// </summary>
        private float _noValue = -1e-30f;

        public float NoValue
        {
            get { return _noValue; }
            set { _noValue = value; }
        }

        public HazardComputationFormula HazardFormula
        {
            get { return _hazardFormula; }
        }

        public LANNOLOR.Generic.MikeZero.eumQuantity VariableEumQuantity
        {
            get { return _variableEumQuantity; }
            set { _variableEumQuantity = value; }
        }


        public int DataSize
        {
            get { return _dataSize; }
            // The first positive value while still -1 takes effect; zero, negatives and later
            // assignments are ignored. For example, setting 100 with max requested gives
            // 100-element current and max arrays, with every max at negative infinity.
            set
            {
                if ((_dataSize == -1) && (value > 0))
                {
                    _dataSize = value;
                    _currentValue = new float[_dataSize];

                    if (ProcessMax || ProcessTimeToPeak)
                    {
                        _maxValue = new float[_dataSize];
                        for (int i = 0; i < _dataSize; i++)
                            _maxValue[i] = float.NegativeInfinity;
                    }

                    if (ProcessMin || ProcessTimeToStart || ProcessDuration)
                    {
                        _minValue = new float[_dataSize];
                        for (int i = 0; i < _dataSize; i++)
                            _minValue[i] = float.PositiveInfinity;
                    }

                    if (ProcessTimeToPeak)
                    {
                        _timeToPeak = new float[_dataSize];
                        for (int i = 0; i < _dataSize; i++)
                            _timeToPeak[i] = float.NaN;
                    }

                    if (ProcessTimeToStart||ProcessDuration)
                    {
                        _timeToStart = new float[_dataSize];
                        for (int i = 0; i < _dataSize; i++)
                            _timeToStart[i] = float.NaN;
                    }

                    if (ProcessDuration)
                    {
                        _duration = new float[_dataSize];
                        for (int i = 0; i < _dataSize; i++)
                            _duration[i] = float.NaN;
                    }
                }
            }
        }


        public int DynamicItemIndex
        {
            get { return _dynamicItemIndex; }
            set { _dynamicItemIndex = value; }
        }

        public bool ProcessDynamic
        {
            get { return _processDynamic; }
        }

        public int FirstStaticItemIndex
        {
            get { return _firstStaticItemIndex; }
            set { _firstStaticItemIndex = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public float StartThreshold
        {
            get { return _startThreshold; }
            set { _startThreshold = value; }
        }

        public float PeakThreshold
        {
            get { return _peakThreshold; }
            set { _peakThreshold = value; }
        }

        public float DurationThreshold
        {
            get { return _durationThreshold; }
            set { _durationThreshold = value; }
        }

        public bool ProcessMin
        {
            get { return _processMin; }
        }

        public bool ProcessMax
        {
            get { return _processMax; }
        }

        public bool ProcessTimeToPeak
        {
            get { return _processTimeToPeak; }
        }

        public bool ProcessTimeToStart
        {
            get { return _processTimeToStart; }
        }

        /// <summary>
        /// -1 means no arrays have been allocated yet.
        /// </summary>
        private int _dataSize = -1;

        public bool ProcessDuration
        {
            get { return _processDuration; }
        }


        /// <summary>
        /// hazardFormula may be null only if ProcessHazardStep is never called, since that path
        /// calls GetHazard on it.
        /// </summary>
        public VariableForAnalysis(bool processDynamic, bool processMin, bool processMax, bool processTimeToPeak, bool processTimeToStart, bool processDuration, HazardComputationFormula hazardFormula = null)
        {
            _processDynamic = processDynamic;
            _processMin = processMin;
            _processMax = processMax;
            _processTimeToPeak = processTimeToPeak;
            _processTimeToStart = processTimeToStart;
            _hazardFormula = hazardFormula;
            _processDuration = processDuration;
        }

        /// <summary>
        /// data must hold at least DataSize elements convertible to float; timestep is the length
        /// added to duration for this step.
        /// </summary>
        public void ProcessStep(Array data, float timeFromStart, double timestep)
        {
            _FillCurrent(data);

            _processStatistic(timeFromStart, timestep);
        }

        public void ProcessHazardStep(Array depth, Array velocity, float timeFromStart, double timestep)
        {
            _FillCurrentHazard(depth, velocity);

            _processStatistic(timeFromStart, timestep);
        }

        private void _FillCurrent(Array data)
        {
            // Convert.ToSingle on each element lets any numeric array type feed the float buffer.
            for (int i = 0; i < _currentValue.Length; i++)
                _currentValue[i] = Convert.ToSingle(data.GetValue(i));
        }

        /// <summary>
        /// The time-to-peak and time-to-start tests run before the max and min updates below, so
        /// they compare against the values from earlier steps. Example: max is negative infinity
        /// and the current value is 0.5 at t=600, so the time to peak becomes 600, and only then
        /// does max become 0.5.
        /// </summary>
        private void _processStatistic(float timeFromStart, double timestep)
        {
            for (int i = 0; i < _currentValue.Length; i++)
            {
                if (_currentValue[i] != this.NoValue)
                {
                    // Each new rise above the maximum moves this time, so it ends up at the step
                    // where the final maximum was reached.
                    if (_processTimeToPeak && (_currentValue[i] > (_maxValue[i] + PeakThreshold)))
                    {
                        _timeToPeak[i] = timeFromStart;
                    }
                    if (_processTimeToStart && float.IsNaN(_timeToStart[i]))
                    {
                        // Either a minimum already exists and the value rises past it by more than
                        // StartThreshold, or this is the first valid value and the time is past
                        // zero. For example, a first valid value at t=0 does not start; one first
                        // seen at t=3600 gives a start of 3600.
                        if ((!float.IsPositiveInfinity(_minValue[i]) && (_currentValue[i] > (_minValue[i] + StartThreshold)))
                            || (float.IsPositiveInfinity(_minValue[i]) && (timeFromStart > 0)))
                        {
                            _timeToStart[i] = timeFromStart;
                        }
                    }
                    if (_processDuration)
                    {
                        // Steps need not be consecutive: with a 60 s timestep, three scattered
                        // steps above the threshold give 180.
                        if (_currentValue[i] > DurationThreshold)
                        {
                            if (float.IsNaN(_duration[i]))
                                _duration[i] = (float)timestep;
                            else
                                _duration[i] += (float)timestep;
                        }
                    }

                    // Rises within PeakThreshold leave the maximum unchanged.
                    if (_processMax||_processTimeToPeak)
                        if (_currentValue[i] > (_maxValue[i] + PeakThreshold))
                            _maxValue[i] = _currentValue[i];
                    if (_processMin || _processTimeToStart || _processDuration)
                        if (_currentValue[i] < (_minValue[i] - StartThreshold))
                            _minValue[i] = _currentValue[i];
                }
            }
        }

        private void _FillCurrentHazard(Array depth, Array velocity)
        {
            
            for (int i = 0; i < _currentValue.Length; i++)
            {

                float vDepth = Convert.ToSingle(depth.GetValue(i));
                float vVel = Convert.ToSingle(velocity.GetValue(i));
                // A missing depth or velocity marks the hazard as missing, so _processStatistic
                // skips that element.
                if (vDepth == NoValue || vVel == NoValue)
                    _currentValue[i] = NoValue;
                else
                {
                    // GetHazard takes velocity first, then depth.
                    _currentValue[i] = this.HazardFormula.GetHazard(vVel, vDepth);
                }
            }
        }
    }
}
