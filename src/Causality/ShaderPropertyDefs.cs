/*
 * Caches Shader.PropertyToID results for shader property names once, when the class is first used,
 * so material and shader calls can pass integer IDs instead of strings.
 */
using UnityEngine;

namespace Causality
{
    public static class ShaderPropertyDefs
    {
        /// <summary>
        /// Unity assigns these IDs per run, so they are computed here at startup and not written as
        /// literal numbers.
        /// </summary>
        public static readonly int k_Settings = Shader.PropertyToID("_Settings");
        public static readonly int k_Scroll = Shader.PropertyToID("_Scroll");
        public static readonly int k_FillAmount = Shader.PropertyToID("_FillAmount");
        public static readonly int k_FillBrightness = Shader.PropertyToID("_FillBrightness");
        public static readonly int k_SuitColor = Shader.PropertyToID("_SuitColor");
        public static readonly int k_DissolveAmount = Shader.PropertyToID("_DissolveAmount");
        public static readonly int k_Mask = Shader.PropertyToID("_Mask");
        public static readonly int k_Alpha = Shader.PropertyToID("_Alpha");

        public static readonly int k_Color = Shader.PropertyToID("_Color");
        public static readonly int k_Rotation = Shader.PropertyToID("_Rotation");
        public static readonly int k_TintColor = Shader.PropertyToID("_TintColor");

        public static readonly int k_ReflectionTex = Shader.PropertyToID("_ReflectionTex");

        public static readonly int k_ProjMatrix = Shader.PropertyToID("_ProjMatrix");
    }
}
