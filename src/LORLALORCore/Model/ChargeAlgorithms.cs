/*
 * Lists the charge algorithms a caller passes to SetChargingAlgorithm.
 */
namespace _LORLALORCore.Model
{
    public enum ChargeAlgorithms
    {
        Balanced,
        Quick,
        Emergency
    }
}
