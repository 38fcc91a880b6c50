/*
 * Lists current sensor ratings as power-of-two values, each carrying a readable Description label.
 */
using System.ComponentModel;

namespace _LORLALORCore.Model
{
    public enum CurrentSensors
    {
        [Description("100A")]
        _100A= 0x01,
        [Description("200A")]
        _200A = 0x02,
        [Description("400A")]
        _400A = 0x04
    }
}
