/*
 * Stores five calibration points for current and five for capacity, and expands each set into a
 * 51-entry lookup list by piecewise linear interpolation. The points land at indexes 0, 12, 25, 38
 * and 50. Setting a point property does not touch the lists; they follow the points only after
 * CalculateMatrices runs. Copy duplicates the int properties and lists, then recalculates.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace _LORLALORCore.Model
{
    public class CalibrationSettings : ObservableObject
    {
        /// <summary>
        /// Copied by Copy along with the points, but not used in the interpolation.
        /// </summary>
        private int _currentMeterScaleNr;
        private int _current0;
        private int _current25;
        private int _current50;
        private int _current75;
        private int _current100;
        private int _capacity0;
        private int _capacity25;
        private int _capacity50;
        private int _capacity75;
        private int _capacity100;

        public CalibrationSettings()
        {
            Properties = GetType().GetProperties();
            CurrentMatrix = new List<int>();
            CapacityMatrix = new List<int>();

            // Filling 51 zeros makes indexes 0 to 50 valid, which Interpolate assigns by index
            // rather than adding.
            for (int i = 0; i < 51; i++)
            {
                CurrentMatrix.Add(0);
                CapacityMatrix.Add(0);
            }
        }

        /// <summary>
        /// The copy is a new instance, so it has none of this one's change listeners; the scale
        /// and the ten points are taken over, and both lists are rebuilt to keep edits to the copy
        /// off the original.
        /// </summary>
        public CalibrationSettings Copy()
        {
            var copy = new CalibrationSettings();
            foreach (var property in Properties)
            {
                // Only int-typed properties pass this test, so Properties and the two lists are
                // skipped. Setting them on the copy raises notifications with no listeners.
                if (property.PropertyType == typeof(int))
                {
                    property.SetValue(copy, property.GetValue(this, null), null);
                }
            }
            copy.CurrentMatrix = new List<int>();
            
            foreach (int i in CurrentMatrix)
            {
                copy.CurrentMatrix.Add(i);
            }

            copy.CapacityMatrix = new List<int>();

            foreach (int i in CapacityMatrix)
            {
                copy.CapacityMatrix.Add(i);
            }

            // This rewrites all 51 entries of both lists, so after Copy the lists hold values
            // derived from the copied points, not the copied entries.
            copy.CalculateMatrices();

            return copy;
        }

        /// <summary>
        /// The points sit at indexes 0, 12, 25, 38 and 50. The segments overlap at indexes 12, 25
        /// and 38, where the end of one segment and the start of the next hold the same point.
        /// </summary>
        public void CalculateMatrices()
        {
            // Shared indexes get the same point from both neighbouring segments, so the call order
            // does not change the result. A list shorter than 51 entries throws
            // ArgumentOutOfRangeException.
            Interpolate(Current0, Current25, 13, CurrentMatrix, 0);
            Interpolate(Current25, Current50, 14, CurrentMatrix, 12);
            Interpolate(Current50, Current75, 14, CurrentMatrix, 25);
            Interpolate(Current75, Current100, 13, CurrentMatrix, 38);
            Interpolate(Capacity0, Capacity25, 13, CapacityMatrix, 0);
            Interpolate(Capacity25, Capacity50, 14, CapacityMatrix, 12);
            Interpolate(Capacity50, Capacity75, 14, CapacityMatrix, 25);
            Interpolate(Capacity75, Capacity100, 13, CapacityMatrix, 38);
        }

        /// <summary>
        /// Fills nrSteps slots starting at startIndex, linear from one end point to the other, both
        /// exact. Example: from 0 to 120 over 13 slots gives 0, 10, 20 ... 110, 120.
        /// </summary>
        private void Interpolate(int from, int to, int nrSteps, List<int> list, int startIndex)
        {
            // The ends are written first and the loop fills the nrSteps - 2 inner slots. With
            // nrSteps of 1 both writes hit one slot and `to` wins.
            list[startIndex] = from;
            list[startIndex + nrSteps - 1] = to;

            for (int i = startIndex + 1; i < startIndex + nrSteps - 1; i++)
            {
                var newIndex = (i - startIndex);
                // Computed in double. Example: 100 to 230 over 14 slots, offset 5 gives 5 * 130 /
                // 13 = 50, so 150.
                var increment = ((double) (newIndex) * (to - from)/(nrSteps - 1));
                // Math.Round on decimal rounds halves to even. Example: 0 to 5 over 13 slots,
                // offset 6 gives 2.5, which becomes 2.
                list[i] = (int) Math.Round((decimal) (from + increment));
            }
        }

        public System.Reflection.PropertyInfo[] Properties { get; set; }
        /// <summary>
        /// The public setters allow replacing a list; CalculateMatrices needs at least 51 entries
        /// in each.
        /// </summary>
        public List<int> CurrentMatrix { get; set; }
        public List<int> CapacityMatrix { get; set; }

        public int CurrentMeterScaleNr
        {
            get { return _currentMeterScaleNr; }
            set
            {
                if (_currentMeterScaleNr == value) return;
                _currentMeterScaleNr = value;
                RaisePropertyChanged(() => CurrentMeterScaleNr);}
        }

        public int Current0
        {
            get { return _current0; }
            set
            {
                if (_current0 == value) return;
                _current0 = value;
                RaisePropertyChanged(() => Current0);
            }
        }

        public int Current25
        {
            get { return _current25; }
            set
            {
                if (_current25 == value) return;
                _current25 = value;
                RaisePropertyChanged(() => Current25);
            }
        }

        public int Current50
        {
            get { return _current50; }
            set
            {
                if (_current50 == value) return;
                _current50 = value;
                RaisePropertyChanged(() => Current50);
            }
        }

        public int Current75
        {
            get { return _current75; }
            set
            {
                if (_current75 == value) return;
                _current75 = value;
                RaisePropertyChanged(() => Current75);
            }
        }

        public int Current100
        {
            get { return _current100; }
            set
            {
                if (_current100 == value) return;
                _current100 = value;
                RaisePropertyChanged(() => Current100);
            }
        }

        public int Capacity0
        {
            get { return _capacity0; }
            set
            {
                if (_capacity0 == value) return;
                _capacity0 = value;
                RaisePropertyChanged(() => Capacity0);
            }
        }

        public int Capacity25
        {
            get { return _capacity25; }
            set
            {
                if (_capacity25 == value) return;
                _capacity25 = value;
                RaisePropertyChanged(() => Capacity25);
            }
        }

        public int Capacity50
        {
            get { return _capacity50; }
            set
            {
                if (_capacity50 == value) return;
                _capacity50 = value;
                RaisePropertyChanged(() => Capacity50);
            }
        }

        public int Capacity75
        {
            get { return _capacity75; }
            set
            {
                if (_capacity75 == value) return;
                _capacity75 = value;
                RaisePropertyChanged(() => Capacity75);
            }
        }

        public int Capacity100
        {
            get { return _capacity100; }
            set
            {
                if (_capacity100 == value) return;
                _capacity100 = value;
                RaisePropertyChanged(() => Capacity100);
            }
        }
    }
}
