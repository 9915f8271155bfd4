using UnityEngine;
using UnityEngine.Rendering;

namespace PeldaRia.Utils
{
    public static class SHUtils
    {
        private static readonly int[] ShaderIds =
        {
            Shader.PropertyToID("unity_SHAr"), Shader.PropertyToID("unity_SHAg"), Shader.PropertyToID("unity_SHAb"),
            Shader.PropertyToID("unity_SHBr"), Shader.PropertyToID("unity_SHBg"), Shader.PropertyToID("unity_SHBb"),
            Shader.PropertyToID("unity_SHC"),
        };

        /// <summary>
        /// Puts the ambient light of a video frame (L2 spherical harmonics, 9 coefficients per colour channel)
        /// into a renderer's property block as the seven vectors the shaders evaluate, scaled by the intensity.
        /// </summary>
        public static void SetSHCoefficientsToPropertyBlock(SphericalHarmonicsL2 sh, MaterialPropertyBlock block, float intensity)
        {
            for (int c = 0; c < 3; c++)
            {
                // constant and linear terms, in { x, y, z, constant } order
                block.SetVector(ShaderIds[c], intensity * new Vector4(sh[c, 3], sh[c, 1], sh[c, 2], sh[c, 0] - sh[c, 6]));
                // quadratic terms
                block.SetVector(ShaderIds[c + 3], intensity * new Vector4(sh[c, 4], sh[c, 5], sh[c, 6] * 3f, sh[c, 7]));
            }
            // the last quadratic term of each channel
            block.SetVector(ShaderIds[6], intensity * new Vector4(sh[0, 8], sh[1, 8], sh[2, 8], 1f));
        }
    }
}
