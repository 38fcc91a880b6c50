/*
 * Maximum charge current choices, valued 0 to 4, for SetMaxChargeCurrent.
 */
namespace _LORLALORCore.Model
{
    public enum MaxChargeCurrent
    {
        A20,
        B40,
        C60,
        D80,
        E100
    }
}
