/*
 * Extends DoubleParameter for update strings that carry a two-hex-digit key ahead of a
 * three-hex-digit value. DataUpdate stores the key in Nr and sends the value through the inherited
 * clamp and scale.
 */
using System.Globalization;
using System.Reflection;

namespace _LORLALORCore.Model
{
    public class KeyDoubleParameter : DoubleParameter
    {
        /// <summary>
        /// Hides the inherited Properties. The base constructor fills the hidden one and this
        /// constructor fills this one, both from the runtime type.
        /// </summary>
        public new PropertyInfo[] Properties { get; set; }

        private int _nr;

        public KeyDoubleParameter()
        {
            Properties = this.GetType().GetProperties();
        }

        public int Nr
        {
            get
            {
                return _nr;
            }

            set
            {
                if (_nr == value)
                    return;

                _nr = value;

                RaisePropertyChanged(() => Nr);
            }
        }

        public override void DataUpdate(string data)
        {
            // Parse number and data; a non-hex field drops the update
            int nr, value;
            // Data must be at least five characters, and anything past the fifth is ignored;
            // "0A1F4" gives Nr 10 and value 500.
            if (!int.TryParse(data.Substring(0, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out nr)
                || !int.TryParse(data.Substring(2, 3), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out value)) return;
            // Nr is set before the value is processed, so listeners see the key change first.
            Nr = nr;
            ProcessDataUpdate(value);
        }

        public override void ResetToDefault()
        {
            CurrentValue = DefaultValue;
        }
    }
}
