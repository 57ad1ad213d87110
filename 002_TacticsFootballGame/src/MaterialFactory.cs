/*
 * Builds URP materials from a colour and optional textures, so callers never handle shaders
 * directly. The three shaders are resolved lazily on first use and kept in static fields. A lookup
 * that returns null isn't cached, so a later access repeats it. The runtime-transparent shader
 * tries a Resources asset, then a named shader, then URP Unlit. SetColor writes both `_BaseColor`
 * and `_Color`, so colours apply whichever shader is found. Several methods also change the wrap,
 * filter and anisotropy settings of the texture passed in. Those settings live on the texture
 * object, so they affect every other material that uses it.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Single point for URP material creation. Shaders are looked up once and cached;
    /// if a shader isn't found, an error is logged.
    /// </summary>
    public static class MaterialFactory
    {
        private static Shader _litShader;
        private static Shader _unlitShader;
        private static Shader _runtimeTransparentShader;

        /// <summary>
        /// The `??` assignment runs Shader.Find only while the field is null.
        /// </summary>
        private static Shader LitShader => _litShader ?? (_litShader = FindOrWarn("Universal Render Pipeline/Lit"));
        private static Shader UnlitShader => _unlitShader ?? (_unlitShader = FindOrWarn("Universal Render Pipeline/Unlit"));
        private static Shader RuntimeTransparentShader
        {
            get
            {
                if (_runtimeTransparentShader != null) return _runtimeTransparentShader;
                // Resources first, then Shader.Find, then the URP Unlit shader as fallbacks.
                _runtimeTransparentShader = Resources.Load<Shader>("Shaders/RuntimeTransparent")
                    ?? Shader.Find("TacticsFootball/RuntimeTransparent") ?? UnlitShader;
                return _runtimeTransparentShader;
            }
        }

        private static Shader FindOrWarn(string name)
        {
            Shader s = Shader.Find(name);
            // The error is logged, but the null shader is still returned to the caller.
            if (s == null)
                Debug.LogError($"[MaterialFactory] Shader not found: '{name}'. Add it to Always Included Shaders.");
            return s;
        }

        public static Material Lit(Color color)
        {
            var mat = new Material(LitShader);
            SetColor(mat, color);
            // Each property is set only if the shader exposes it, giving a matte, non-metallic
            // default.
            if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0f);
            if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", 0.12f);
            return mat;
        }

        public static Material TexturedLit(Color color, Texture texture, Vector2 tiling)
        {
            Material mat = Lit(color);
            // With no texture, the result is identical to Lit.
            if (texture == null) return mat;
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.filterMode = FilterMode.Bilinear;
            // URP shaders use `_BaseMap`; other shaders fall back to the main texture slot.
            if (mat.HasProperty("_BaseMap"))
            {
                mat.SetTexture("_BaseMap", texture);
                mat.SetTextureScale("_BaseMap", tiling);
            }
            else
            {
                mat.mainTexture = texture;
                mat.mainTextureScale = tiling;
            }
            // Textured surfaces get slightly more smoothness than Lit's 0.12.
            if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", 0.18f);
            return mat;
        }

        /// <summary>
        /// Adds realtime base-map emission so surfaces keep their hue regardless of lighting.
        /// It deliberately does not register with the global illumination system.
        /// </summary>
        public static void ApplyShadowIndependentFill(Material material, float strength)
        {
            // Does nothing on shaders without an emission colour.
            if (material == null || !material.HasProperty("_EmissionColor")) return;
            Color baseColor = material.HasProperty("_BaseColor") ? material.GetColor("_BaseColor")
                : material.HasProperty("_Color") ? material.GetColor("_Color") : Color.white;
            // Uses Rec. 709 luminance weights to judge how bright the base colour is.
            float luminance = baseColor.r * 0.2126f + baseColor.g * 0.7152f + baseColor.b * 0.0722f;
            // Luminance up to 0.25 keeps full strength, and from 0.85 up it drops to 52 %. Mid
            // grey at 0.55 gives 0.76, and white at strength 0.5 emits 0.26 per channel.
            float brightSurfaceScale = Mathf.Lerp(1f, 0.52f, Mathf.InverseLerp(0.25f, 0.85f, luminance));
            float appliedStrength = strength * brightSurfaceScale;
            Color emission = new Color(baseColor.r * appliedStrength, baseColor.g * appliedStrength, baseColor.b * appliedStrength, 1f);
            material.SetColor("_EmissionColor", emission);
            // Copies the base map's tiling and offset so the emitted texture lines up with the
            // visible one.
            if (material.HasProperty("_BaseMap") && material.HasProperty("_EmissionMap"))
            {
                Texture baseMap = material.GetTexture("_BaseMap");
                if (baseMap != null)
                {
                    material.SetTexture("_EmissionMap", baseMap);
                    material.SetTextureScale("_EmissionMap", material.GetTextureScale("_BaseMap"));
                    material.SetTextureOffset("_EmissionMap", material.GetTextureOffset("_BaseMap"));
                }
            }
            material.EnableKeyword("_EMISSION");
            material.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
        }

        public static Material Unlit(Color color)
        {
            var mat = new Material(UnlitShader);
            SetColor(mat, color);
            return mat;
        }

        public static Material UnlitTransparent(Color color)
        {
            var mat = new Material(RuntimeTransparentShader);
            SetColor(mat, color);
            return mat;
        }

        public static Material EmissiveTransparent(Color color, float emissionIntensity = 3f)
        {
            var mat = new Material(RuntimeTransparentShader);
            // Multiplies only the RGB channels; alpha is restored after the multiply. For example,
            // (1, 0.5, 0, 0.4) × 3 gives (3, 1.5, 0, 0.4), an over-bright colour with unchanged
            // transparency.
            Color scaled = color * emissionIntensity;
            scaled.a = color.a;
            SetColor(mat, scaled);
            return mat;
        }

        public static Material TexturedEmissiveTransparent(Texture texture, Color color,
            float emissionIntensity = 3f)
        {
            var mat = EmissiveTransparent(color, emissionIntensity);
            if (texture != null)
            {
                // Clamp stops a single image from bleeding at its edges; trilinear filtering with
                // 4× anisotropy keeps it sharp at grazing angles.
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Trilinear;
                texture.anisoLevel = 4;
                mat.SetTexture("_MainTex", texture);
            }
            return mat;
        }

        /// <summary>
        /// Transparent texture for a player's marker ring, drawn in the transparent queue.
        /// </summary>
        public static Material TexturedMarkerTransparent(Texture texture, Color color)
        {
            var mat = new Material(RuntimeTransparentShader);
            SetColor(mat, color);
            if (texture != null)
            {
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Trilinear;
                texture.anisoLevel = 4;
                mat.SetTexture("_MainTex", texture);
            }
            // 3000 is Unity's Transparent render queue value.
            mat.renderQueue = 3000;
            return mat;
        }

        /// <summary>
        /// Alpha-weighted additive texture, drawn in the transparent queue.
        /// </summary>
        public static Material TexturedAdditive(Texture texture, Color color)
        {
            var mat = new Material(RuntimeTransparentShader);
            SetColor(mat, color);
            if (texture != null)
            {
                // Repeat wrapping lets this texture tile, unlike the clamped marker and emissive
                // variants.
                texture.wrapMode = TextureWrapMode.Repeat;
                texture.filterMode = FilterMode.Trilinear;
                texture.anisoLevel = 4;
                mat.SetTexture("_MainTex", texture);
            }
            // SrcAlpha/One blending adds colour × alpha onto what is behind it, so the result only
            // brightens. This applies only when the shader exposes these blend properties.
            if (mat.HasProperty("_SrcBlend")) mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            if (mat.HasProperty("_DstBlend")) mat.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.One);
            mat.renderQueue = 3000;
            return mat;
        }

        public static Material TexturedUnlitTransparent(Texture texture)
        {
            var mat = new Material(RuntimeTransparentShader);
            // A white tint leaves the texture's own colours as the base.
            SetColor(mat, Color.white);
            if (texture != null)
            {
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Bilinear;
                mat.SetTexture("_MainTex", texture);
            }
            return mat;
        }

        public static void ApplyTransparentSurface(Material material, Texture surface,
            float strength, Vector2 tiling)
        {
            // Applies only to shaders that expose `_SurfaceTex`; anything else is left unchanged.
            if (material == null || surface == null || !material.HasProperty("_SurfaceTex")) return;
            surface.wrapMode = TextureWrapMode.Repeat;
            surface.filterMode = FilterMode.Trilinear;
            surface.anisoLevel = 8;
            material.SetTexture("_SurfaceTex", surface);
            // Strength is clamped to 0–1, and the tiling is packed into the vector's xy with zw
            // set to zero.
            material.SetFloat("_SurfaceStrength", Mathf.Clamp01(strength));
            material.SetVector("_SurfaceTiling", new Vector4(tiling.x, tiling.y, 0f, 0f));
        }

        /// <summary>
        /// Both colour properties are written when present, so one call covers URP and legacy-named
        /// shaders.
        /// </summary>
        private static void SetColor(Material mat, Color color)
        {
            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", color);
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", color);
        }
    }
}
