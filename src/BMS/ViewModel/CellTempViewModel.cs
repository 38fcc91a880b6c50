/*
 * Holds the lowest and highest cell temperature gauges as one pair of KeyDoubleParameterViewModel
 * instances, so a view can bind to both through a single object. The dashboard builds it from its
 * own MinTempCell and MaxTempCell.
 */
using System.Windows.Controls;
using _LORLALORCore;
using GalaSoft.MvvmLight;

namespace BMS.ViewModel {
    public class CellTempViewModel : ViewModelBase {
        private KeyDoubleParameterViewModel _minCell;
        private KeyDoubleParameterViewModel _maxCell;

        /// <summary>
        /// Assigns through the setters, so change notifications fire even here, before any view has
        /// bound to the object.
        /// </summary>
        public CellTempViewModel(KeyDoubleParameterViewModel minCell, KeyDoubleParameterViewModel maxCell) {
            MinCell = minCell;
            MaxCell = maxCell;
        }

        public KeyDoubleParameterViewModel MinCell {
            get { return _minCell; }
            set {
                if (_minCell == value) return;
                _minCell = value;
                RaisePropertyChanged(() => MinCell);
            }
        }

        public KeyDoubleParameterViewModel MaxCell {
            get { return _maxCell; }
            set {
                if (_maxCell == value) return;
                _maxCell = value;
                RaisePropertyChanged(() => MaxCell);
            }
        }
    }
}
