using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Precomputed per-axis resampling kernels. The arrays are shared statics, so each CalcKernels
    /// call overwrites the previous result.
    /// </summary>
    public static class MagicKernel
    {
        public static KernelInfo[] kx = new KernelInfo[8192];
        public static KernelInfo[] ky = new KernelInfo[8192];
        public static float[] wx = new float[8192 * 4];
        public static float[] wy = new float[8192 * 4];

        /// <summary>
        /// ki is the offset of the first weight in the weight array; min..max is the inclusive
        /// source range, with one stored weight per source index.
        /// </summary>
        public struct KernelInfo
        {
            public short ki;
            public short min;
            public int max;
        }

        /// <summary>
        /// The per-axis overload takes the destination length first and the source length second.
        /// </summary>
        public static void CalcKernels(int w, int h, int w_new, int h_new)
        {
            CalcKernels(w_new, w, kx, wx);
            CalcKernels(h_new, h, ky, wy);
        }

        public static void CalcKernels(int len, int len0, KernelInfo[] kernel_i, float[] kernel_w)
        {
            // Example: len0 = 100 and len = 200 give step 0.5 and start -0.25, so destination 0
            // samples source position -0.25 and pixel centres line up.
            float scale = (float)len / len0;
            float step = 1.0f / scale;
            float start = 0.5f * (step - 1);
            KernelInfo kernel = default(KernelInfo);
            int ii = 0;
            int ki = 0;
            while (ii < len)
            {
                float x = start + step * ii;
                // Enlarging uses three quadratic B-spline taps, kx1 (left), kx0 (centre) and kx2
                // (right). They always sum to 1, so no normalisation is needed.
                if (step < 1)
                {
                    // optimisation for not-shrinking (each x has 3 y)
                    int index = Mathf.RoundToInt(x);

                    // create kernel info
                    kernel.ki = (short)ki;
                    kernel.min = (short)(index - 1);
                    kernel.max = (short)(index + 1);
                    float dx0 = x - index;
                    float kx0 = 0.75f - dx0 * dx0;
                    float dx1 = dx0 - 0.5f;
                    float kx1 = 0.5f * dx1 * dx1;
                    float dx2 = dx0 + 0.5f;
                    float kx2 = 0.5f * dx2 * dx2;
                    // A tap that falls outside the source is folded into its neighbour. This keeps
                    // the weight sum at 1, and the stored weight count stays equal to max - min +
                    // 1.
                    if (kernel.min < 0)
                    {
                        kernel.min = 0;
                        // merge the weight with neightbour pixel
                        if (kernel.max >= len0)
                        { /* ended up only 1 pixel */
                            kernel.max = len0 - 1; /* already index = 0*/
                            kernel_w[ki] = kx0 + kx1 + kx2;
                            ki++;
                        }
                        else
                        {
                            kernel_w[ki] = kx0 + kx1;
                            ki++;
                            kernel_w[ki] = kx2;
                            ki++;
                        }
                    }
                    else if (kernel.max >= len0)
                    {
                        kernel.max = len0 - 1;
                        // merge the weight with neightbour pixel
                        kernel_w[ki] = kx1;
                        ki++;
                        kernel_w[ki] = kx0 + kx2;
                        ki++;
                    }
                    else
                    {
                        // store the weight
                        kernel_w[ki] = kx1;
                        ki++;
                        kernel_w[ki] = kx0;
                        ki++;
                        kernel_w[ki] = kx2;
                        ki++;
                    }
                }
                else
                {
                    // resizing (each x will have N y)

                    // get range
                    float m = 1.5f * step;//range
                    // Shrinking widens the support to 1.5 * step source pixels on each side.
                    // Distances are then multiplied by scale, so the kernel spans 1.5 destination
                    // pixels.
                    kernel.ki = (short)ki;
                    kernel.min = (short)Mathf.CeilToInt(x - m);//index starts from 0
                    kernel.max = (short)Mathf.FloorToInt(x + m);

                    // calc weight
                    float weight_sum = 0;

                    for (int j = kernel.min; j <= kernel.max; j++)
                    {
                        // find the distance to the source position
                        float dx = (j - x) * scale;

                        // abs()
                        if (dx < 0) dx = -dx;

                        float k;
                        if (dx > 0.5f)
                        {
                            // https://en.wikipedia.org/wiki/B-spline
                            float dx0 = dx - 1.5f;
                            k = 0.5f * dx0 * dx0;
                        }
                        else
                        {
                            // variant of mitchell when B = 0, C = 0.75
                            k = 0.75f - dx * dx;
                        }

                        // accumulate and store
                        if (j >= 0 & j < len0)
                        {
                            // Only taps inside the source are stored, so the stored weights line
                            // up with the clipped min..max range below.
                            weight_sum += k;
                            kernel_w[ki] = k;
                            ki++;
                        }
                    }

                    // clip to range - but clipped will have wrong weight sum
                    if (kernel.min < 0) kernel.min = 0;
                    if (kernel.max >= len0) kernel.max = len0 - 1;

                    // normalize weight
                    float r = 1.0f / weight_sum;
                    // Renormalise, because the taps dropped at the edges left the sum below 1.
                    for (int j = kernel.min, k = kernel.ki; j <= kernel.max; j++, k++)
                        kernel_w[k] *= r;
                }

                // store kernel and continue
                kernel_i[ii] = kernel;
                ii++;
            }
        }
    }
}
