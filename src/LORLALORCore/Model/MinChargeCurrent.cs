/*
 * Sixteen minimum charge current choices, valued 0 to 15, passed to SetMinChargeCurrent.
 */
namespace _LORLALORCore.Model
{
    public enum MinChargeCurrent
    {
        A2,
        B3,
        C4,
        D5,
        E6,
        F7,
        G8,
        H9,
        I10,
        J11,
        K12,
        L13,
        M14,
        N15,
        O16,
        P17
    }
}
