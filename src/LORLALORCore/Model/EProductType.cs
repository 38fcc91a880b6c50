namespace _LORLALORCore.Model
{
    /// <summary>
    /// Kind of product the tool is talking to.
    /// </summary>
    public enum EProductType
    {
        BMS,
        OffGrid,
        MPPT,
        IopSerie,
        PCS,
        SecondaryBatteries,
        PCE
    }
}
