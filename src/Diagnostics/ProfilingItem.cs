/*
 * Times a tree of named work units and counts their steps, reporting each change to one shared
 * callback. Every item, including sub-items from CreateSubItem, gets the same heartbeat action,
 * which is called when an item is constructed and after each step, so one listener sees progress
 * from any node. Monitor and MonitorStep run a delegate between Start and Stop. Start throws while
 * the stopwatch is already running, so nested or overlapping monitoring of the same item fails.
 * Step durations feed a sliding average over the last 100 steps, and the remaining-time estimate
 * is built from that average.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public class ProfilingItem : IRuntimeProfilingItem
    {
        private const int SlidingAverageWindowLength = 100;

        private readonly Action<IProfilingItem> _heartBeatMonitor;
        private readonly string _name;
        private readonly Stopwatch _sw;
        private readonly LinkedList<ProfilingItem> _subItems;
        private readonly SlidingAverage _averageStepDuration;
        private int _currentStep;
        private int _totalSteps;
        private DateTime _lastStepTime;

        public ProfilingItem(Action<IProfilingItem> heartBeatMonitor, string name, int stepcount = 0)
        {
            _heartBeatMonitor = heartBeatMonitor;
            _name = name;
            _totalSteps = stepcount;
            _subItems = new LinkedList<ProfilingItem>();
            _averageStepDuration = new SlidingAverage(SlidingAverageWindowLength);
            _sw = new Stopwatch();
            // The first step's duration is measured from construction, so it includes any time
            // before monitored work began.
            _lastStepTime = DateTime.Now;
            // All fields are assigned before this call, so the callback already sees a complete
            // item with zero elapsed time and no steps.
            _heartBeatMonitor(this);
        }

        public string Name
        {
            get { return _name; }
        }

        // Intended to indicate total time spent in this node AND in child nodes (recursively).
        public TimeSpan ElapsedTime
        {
            get { return _sw.Elapsed; }
        }

        public int TotalSteps
        {
            get { return Math.Max(_totalSteps, _currentStep); }
        }

        public int ProcessedSteps
        {
            get { return _currentStep; }
        }

        public IEnumerable<IProfilingItem> SubItems
        {
            get { return _subItems; }
        }

        public TimeSpan RealtimeEta
        {
            // Remaining steps times the average step duration. For example, 40 of 100 steps done
            // with a 250 ms average gives 60 × 250 = 15000 ms. Before any step the average is
            // zero, so the estimate is zero too.
            get { return TimeSpan.FromMilliseconds((_totalSteps - _currentStep) * _averageStepDuration.Average.TotalMilliseconds); }
        }
        public TimeSpan RealtimeAvgStepDuration
        {
            get { return _averageStepDuration.Average; }
        }

        private void Start()
        {
            if (_sw.IsRunning)
            {
                throw new InvalidOperationException("Monitor overlap detected");
            }
            // The stopwatch is resumed, never reset, so ElapsedTime adds up every monitored
            // interval of this item.
            _sw.Start();
        }

        public void Step()
        {
            var now = DateTime.Now;
            // Wall-clock time since the previous step, not stopwatch time, so gaps between Monitor
            // calls count toward the average.
            _averageStepDuration.Add(now - _lastStepTime);
            _lastStepTime = now;

            // Steps beyond the declared count raise the total rather than exceed it. With
            // stepcount 0 the total simply tracks the processed count.
            if (++_currentStep > _totalSteps)
            {
                _totalSteps = _currentStep;
            }

            _heartBeatMonitor(this);
        }

        private void Stop(bool isStep = false)
        {
            // The stopwatch stops before Step runs, so the heartbeat callback sees the elapsed
            // time already including this interval.
            _sw.Stop();
            if (isStep)
            {
                Step();
            }
        }

        private void Measure(Action enclosedAction, bool isStep = false)
        {
            Start();
            try
            {
                enclosedAction();
            }
            finally
            {
                // Runs in finally so the stopwatch always stops. Without this, the next Start
                // would throw an overlap error. With isStep, a step is counted even when the
                // delegate throws.
                Stop(isStep);
            }
        }

        private T Measure<T>(Func<T> enclosedFunction, bool isStep = false)
        {
            Start();

            try
            {
                return enclosedFunction();
            }
            finally
            {
                // Same finally rule as the Action overload; the return value passes through after
                // Stop has run.
                Stop(isStep);
            }
        }

        public void Monitor(Action enclosedAction)
        {
            Measure(enclosedAction);
        }

        public void MonitorStep(Action enclosedAction)
        {
            Measure(enclosedAction,true);
        }

        public T Monitor<T>(Func<T> enclosedFunction)
        {
            return Measure(enclosedFunction);
        }

        public T MonitorStep<T>(Func<T> enclosedFunction)
        {
            return Measure(enclosedFunction,true);
        }

        public IRuntimeProfilingItem CreateSubItem(string name, int stepcount = 0)
        {
            // AddLast returns the new list node, and Value is the new child. Children keep
            // creation order, and StatusRenderer relies on that order to find the newest one.
            return _subItems.AddLast(new ProfilingItem(_heartBeatMonitor, name, stepcount)).Value;
        }
    }
}
