namespace Mage.Effects
{
    /// <summary>
    /// In fades from black; Out fades to black and back; OutContinued fades to black and stays.
    /// </summary>
    public enum CyreDorFadingMode {
        In,
        Out,
        OutContinued
    }
}
