/*
 * Maps each FairyGUI blend mode to a pair of Unity source and destination blend factors and writes
 * that pair into a material's "_BlendSrcFactor" and "_BlendDstFactor" floats. Apply reads the pair
 * from one shared static table, and Override rewrites a pair in that table, so an override changes
 * what every later Apply call sets for that mode.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace FairyGUI
{
    public class BlendModeUtils
    {
        public BlendModeUtils()
        {
        }

        /// <summary>
        /// Flat table of (source, destination) pairs with one pair per blend mode, stored as floats
        /// because Material.SetFloat takes a float. A mode whose integer value is 1 uses entries 2
        /// and 3, which are One and One.
        /// </summary>
        static float[] Factors = new float[] {
            (int)UnityEngine.Rendering.BlendMode.SrcAlpha, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
            (int)UnityEngine.Rendering.BlendMode.One, (int)UnityEngine.Rendering.BlendMode.One,
            (int)UnityEngine.Rendering.BlendMode.SrcAlpha, (int)UnityEngine.Rendering.BlendMode.One,
            (int)UnityEngine.Rendering.BlendMode.DstColor, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
            (int)UnityEngine.Rendering.BlendMode.One, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcColor,
            (int)UnityEngine.Rendering.BlendMode.Zero, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
            (int)UnityEngine.Rendering.BlendMode.Zero, (int)UnityEngine.Rendering.BlendMode.SrcAlpha,
            (int)UnityEngine.Rendering.BlendMode.OneMinusDstAlpha, (int)UnityEngine.Rendering.BlendMode.DstAlpha,
            (int)UnityEngine.Rendering.BlendMode.One, (int)UnityEngine.Rendering.BlendMode.Zero,
            (int)UnityEngine.Rendering.BlendMode.SrcAlpha, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
            (int)UnityEngine.Rendering.BlendMode.SrcAlpha, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
            (int)UnityEngine.Rendering.BlendMode.SrcAlpha, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha,
        };

        public static void Apply(Material mat, BlendMode blendMode)
        {
            // Each mode owns two slots, so its integer value times two is the index of its source
            // factor and the next slot is its destination factor.
            int i = (int)blendMode * 2;
            mat.SetFloat("_BlendSrcFactor", Factors[i]);
            mat.SetFloat("_BlendDstFactor", Factors[i + 1]);
        }

        public static void Override(BlendMode blendMode, UnityEngine.Rendering.BlendMode srcFactor, UnityEngine.Rendering.BlendMode dstFactor)
        {
            int i = (int)blendMode * 2;
            // Writes into the shared static table, so the new factors apply to every material that
            // is passed to Apply with this mode from now on.
            Factors[i] = (int)srcFactor;
            Factors[i + 1] = (int)dstFactor;
        }
    }
}
