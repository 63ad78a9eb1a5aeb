/*
 * Keeps the mean of the most recent TimeSpan samples, up to a fixed window, using a running sum in
 * milliseconds so each Add takes constant time.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Diagnostics
{
    public class SlidingAverage
    {
        private readonly LinkedList<double> _values;
        private readonly int _windowLength;
        private double _sum;
        private TimeSpan _average;

        public SlidingAverage(int windowLength)
        {
            if (windowLength <= 0)
            {
                throw new ArgumentOutOfRangeException("windowLength", windowLength, "windowLength must be greater than zero.");
            }

            _values = new LinkedList<double>();
            _windowLength = windowLength;
            _average = TimeSpan.Zero;
        }

        public TimeSpan Average
        {
            get { return _average; }
        }

        public void Add(TimeSpan value)
        {
            // New samples go to the head, so the tail holds the oldest one. When the window is
            // full, the oldest sample is removed from both the sum and the list. For example, with
            // window 3 holding 10, 20 and 30, adding 40 gives (20+30+40)/3 = 30 ms.
            if (_values.Count == _windowLength)
            {
                _sum -= _values.Last.Value;
                _values.RemoveLast();
            }

            _values.AddFirst(value.TotalMilliseconds);
            _sum += value.TotalMilliseconds;
            // Count is at least 1 here, so there is no division by zero.
            _average = TimeSpan.FromMilliseconds(_sum / _values.Count);
        }
    }
}
