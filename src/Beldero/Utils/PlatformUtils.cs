/*
 * Works out the largest listed screen resolution and a pixels-per-centimetre figure on first use
 * and caches both. When the engine reports no DPI, it falls back to defaults chosen by platform.
 */
using UnityEngine;

namespace Beldero.Utils
{
    public static class PlatformUtils
    {
        /// <summary>
        /// Zero means not yet computed, and each getter recomputes while its value is still zero.
        /// </summary>
        private static int screenResolutionX;
        private static int screenResolutionY;

        private static void GetScreenResolution()
        {
            foreach (Resolution res in Screen.resolutions)
            {
                // A mode replaces the current pick only when it is larger in both width and
                // height, so with 1920x1080 followed by 2560x1080 the second is skipped.
                if (res.width > screenResolutionX && res.height > screenResolutionY)
                {
                    screenResolutionX = res.width;
                    screenResolutionY = res.height;
                }
            }

            // When no listed mode is found, the current window size is used instead.
            if (screenResolutionX == 0)
            {
                screenResolutionX = Screen.width;
            }
            if (screenResolutionY == 0)
            {
                screenResolutionY = Screen.height;
            }
        }

        /// <summary>
        /// Highest screen resolution
        /// </summary>
        public static int ScreenResolutionX
        {
            get
            {
                if (screenResolutionX == 0)
                {
                    GetScreenResolution();
                }
                return screenResolutionX;
            }
        }
        /// <summary>
        /// Highest screen resolution
        /// </summary>
        public static int ScreenResolutionY
        {
            get
            {
                if (screenResolutionY == 0)
                {
                    GetScreenResolution();
                }
                return screenResolutionY;
            }
        }

        private static float pixelsPerCm;
        public static float PixelsPerCm
        {
            get
            {
                // The value is computed once and then cached, so later changes to screen or DPI
                // are not seen.
                if (pixelsPerCm > 0) return pixelsPerCm;
                // Screen.dpi reports 0 when the density is unknown. A found or defaulted dpi is
                // divided by 2.54 centimetres per inch, so 96 dpi gives about 37.8.
                var dpi = Screen.dpi;

                if (dpi <= 0)
                {
                    var x = ScreenResolutionX;
                    var y = ScreenResolutionY;

                    switch (Application.platform)
                    {
                        case RuntimePlatform.OSXEditor:
                        case RuntimePlatform.OSXPlayer:
                            dpi = 72;
                            break;
                        case RuntimePlatform.WindowsPlayer:
                        case RuntimePlatform.WindowsEditor:
                            dpi = 96;
                            break;
                        case RuntimePlatform.WSAPlayerX86:
                        case RuntimePlatform.WSAPlayerX64:
                        case RuntimePlatform.WSAPlayerARM:
                            dpi = 96;
                            break;
                        case RuntimePlatform.LinuxPlayer:
                            dpi = 96;
                            break;
                        case RuntimePlatform.Android:
                            // A non-positive result falls back to a guess from the longer and
                            // shorter screen sides; for example, 1280x720 gives 320.
                            dpi = DisplayMetricsAndroid.DensityDPI;
                            if (dpi <= 0)
                            {
                                var wm = Mathf.Min(x, y);
                                var wx = Mathf.Max(x, y);

                                if (wx >= 960 && wm >= 720) dpi = 320;
                                else if (wx >= 640 && wm >= 480) dpi = 240;
                                else if (wx >= 470 && wm >= 320) dpi = 160;
                                else dpi = 120;
                            }
                            break;
                        case RuntimePlatform.IPhonePlayer:
                            // The DPI is chosen by screen width alone, with 163 used when no
                            // listed width matches.
                            if (x == 640) dpi = 326;
                            else if (x == 1024) dpi = 132;
                            else if (x == 2048) dpi = 264;
                            else dpi = 163;
                            break;
                        default:
                            dpi = 96;
                            break;
                    }
                }

                // conversion Constant
                pixelsPerCm = dpi / 2.54f;

                return pixelsPerCm;
            }
        }
    }
}
