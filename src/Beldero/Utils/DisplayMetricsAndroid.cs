namespace Beldero.Utils
{
    /// <summary>
    /// Android's DisplayMetrics.densityDpi, read from the Java side of the player. This host runs
    /// no Java VM, so the density is unknown (0) and callers fall back to their own guess.
    /// </summary>
    public static class DisplayMetricsAndroid
    {
        public static int DensityDPI { get { return 0; } }
    }
}
