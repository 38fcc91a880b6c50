/*
 * Three charge states, valued 0 to 2 in declaration order.
 */
namespace _LORLALORCore.Model
{
    public enum ChargeState
    {
        Off,
        Selected,
        On
    }
}
