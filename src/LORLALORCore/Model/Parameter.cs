/*
 * Base for named device parameters: a key, name, input and last values, plus virtual hooks that do
 * nothing unless a subclass overrides them. These auto-properties raise no change notification.
 */
using System.Globalization;
using GalaSoft.MvvmLight;

namespace _LORLALORCore.Model
{
    public class Parameter : ObservableObject
    {
        public int Key { get; set; }
        public string Name { get; set; }
        public double CurrentInputValue { get; set; }
        public double LastValue { get; set; }

        public virtual void DataUpdate(string pData)
        {
        }

        public virtual void ProcessDataUpdate(double pValue)
        {
        }

        public virtual void SetInputValue(double pValue)
        {
        }

        public virtual void ResetToDefault()
        {
        }

        /// <summary>
        /// Throws FormatException on non-hex text, so the failure reaches the caller.
        /// </summary>
        protected int ParseHex(string hex)
        {
            return int.Parse(hex, NumberStyles.HexNumber);
        }
    }

    public class BoolParameter : Parameter
    {
        public bool DefaultValue { get; set; }
        public bool CurrentValue { get; set; }
    }
}
