/*
 * Builds a block-figure footballer from Unity primitives under a given root and returns a
 * ModularPlayerRig that holds its kit colours, materials and the transforms that poses move. Build
 * picks kit or goalkeeper colours, makes the materials, then places each part by local offset and
 * scale. Pivot makes empty joints and Part makes primitives under them, so the head and arm
 * segments turn as groups. The offsets assume the root at the hips: the boot soles end at y -0.96.
 */
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The footballer every kit can wear: a block-built body whose shirt colours are baked into
    /// the jersey texture (the national kit atlas when the nation has one, otherwise a swatch of
    /// the kit colour), so dimming multiplies the texture instead of recolouring it. Parts follow
    /// the non-humanoid layout: the root sits at the hips, about one unit above the soles.
    /// </summary>
    public static class UnifiedFootballerModel
    {
        public static ModularPlayerRig Build(
            Transform root,
            PlayerState player,
            TeamKit kit,
            Texture2D kitAtlas,
            bool useSupportedNationalKit)
        {
            // This one flag decides the colours, the sleeves and gloves, and whether the legs are
            // one trouser block or thigh, knee and sock.
            bool keeper = player.IsGoalkeeper;
            // A keeper's trim is always white, and a keeper's socks take the trouser colour, so
            // the keeper's lower body is one colour.
            var rig = new ModularPlayerRig
            {
                UsesHumanoidRig = false,
                JerseyColor = keeper ? kit.GoalkeeperShirt : kit.Shirt,
                ShortsColor = keeper ? kit.GoalkeeperTrousers : kit.Shorts,
                TrimColor = keeper ? Color.white : kit.Trim,
                SocksColor = keeper ? kit.GoalkeeperTrousers : kit.Socks
            };

            // A nation's own atlas already carries its colours; any other kit is baked into a
            // one-colour swatch so the jersey still keeps its colour in the texture.
            Texture2D jerseyTexture = useSupportedNationalKit && kitAtlas != null ? kitAtlas : Swatch(rig.JerseyColor);
            // The tint is white, so the texture's own colours show, and dimming later can multiply
            // against them.
            rig.JerseyMaterial = MaterialFactory.TexturedLit(Color.white, jerseyTexture, Vector2.one);
            rig.JerseyMaterial.name = "UnifiedKit_Jersey";
            // Named only renames the material it is given and returns the same instance.
            rig.ShortsMaterial = Named(MaterialFactory.Lit(rig.ShortsColor), "UnifiedKit_Shorts");
            rig.TrimMaterial = Named(MaterialFactory.Lit(rig.TrimColor), "UnifiedKit_Trim");
            rig.SocksMaterial = Named(MaterialFactory.Lit(rig.SocksColor), "UnifiedKit_Socks");
            Material skin = Named(MaterialFactory.Lit(SkinColor(player.SkinTone)), "UnifiedKit_Skin");
            Material hair = Named(MaterialFactory.Lit(new Color(0.16f, 0.09f, 0.055f)), "UnifiedKit_Hair");
            Material boots = Named(MaterialFactory.Lit(new Color(0.035f, 0.04f, 0.045f)), "UnifiedKit_Boots");
            // This eye-white material also serves as the keeper's glove material further down.
            Material white = Named(MaterialFactory.Unlit(new Color(0.98f, 0.98f, 0.94f)), "UnifiedKit_EyeWhite");
            Material iris = Named(MaterialFactory.Unlit(new Color(0.24f, 0.36f, 0.5f)), "UnifiedKit_Iris");
            Material pupil = Named(MaterialFactory.Unlit(new Color(0.035f, 0.025f, 0.02f)), "UnifiedKit_Pupil");

            // The torso spans y -0.09 to 0.55 (0.23 ± 0.32), and its front face is at z 0.2.
            Part(root, "Torso", PrimitiveType.Cube, new Vector3(0f, 0.23f, 0f), new Vector3(0.74f, 0.64f, 0.4f), rig.JerseyMaterial);
            // The hem's front is at z 0.203 (0.192 + 0.011), so it stands just proud of the torso
            // front and stays visible.
            Part(root, "ShirtHem", PrimitiveType.Cube, new Vector3(0f, -0.015f, 0.192f), new Vector3(0.67f, 0.045f, 0.022f), rig.TrimMaterial);
            // The shorts span y -0.25 to -0.01, so they overlap the torso bottom and leave no gap
            // at the waist.
            Part(root, "Shorts", PrimitiveType.Cube, new Vector3(0f, -0.13f, 0f), new Vector3(0.66f, 0.24f, 0.4f), rig.ShortsMaterial);

            // The pivot sits at the torso top, and all head parts hang off it, so rotating
            // HeadPivot turns neck, face and hair together.
            rig.HeadPivot = Pivot(root, "HeadPivot", new Vector3(0f, 0.56f, 0f));
            Part(rig.HeadPivot, "Neck", PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.22f, 0.12f, 0.22f), skin);
            Part(rig.HeadPivot, "Head", PrimitiveType.Sphere, new Vector3(0f, 0.18f, 0f), new Vector3(0.42f, 0.44f, 0.4f), skin);
            Part(rig.HeadPivot, "Hair", PrimitiveType.Cube, new Vector3(0f, 0.37f, -0.01f), new Vector3(0.36f, 0.08f, 0.34f), hair);
            Part(rig.HeadPivot, "Nose", PrimitiveType.Sphere, new Vector3(0f, 0.135f, 0.224f), new Vector3(0.07f, 0.09f, 0.075f), skin);
            // The eye white, iris and pupil step forward in z (0.205, 0.229, 0.246), so each layer
            // sits in front of the one before. The rig keeps all six so they can be moved later.
            rig.LeftEye = Part(rig.HeadPivot, "LeftEye", PrimitiveType.Sphere, new Vector3(-0.09f, 0.22f, 0.205f), new Vector3(0.085f, 0.085f, 0.045f), white);
            rig.RightEye = Part(rig.HeadPivot, "RightEye", PrimitiveType.Sphere, new Vector3(0.09f, 0.22f, 0.205f), new Vector3(0.085f, 0.085f, 0.045f), white);
            rig.LeftIris = Part(rig.HeadPivot, "LeftIris", PrimitiveType.Sphere, new Vector3(-0.09f, 0.22f, 0.229f), new Vector3(0.055f, 0.06f, 0.026f), iris);
            rig.RightIris = Part(rig.HeadPivot, "RightIris", PrimitiveType.Sphere, new Vector3(0.09f, 0.22f, 0.229f), new Vector3(0.055f, 0.06f, 0.026f), iris);
            rig.LeftPupil = Part(rig.HeadPivot, "LeftPupil", PrimitiveType.Sphere, new Vector3(-0.09f, 0.22f, 0.246f), new Vector3(0.026f, 0.034f, 0.018f), pupil);
            rig.RightPupil = Part(rig.HeadPivot, "RightPupil", PrimitiveType.Sphere, new Vector3(0.09f, 0.22f, 0.246f), new Vector3(0.026f, 0.034f, 0.018f), pupil);

            // Keepers wear long sleeves and white gloves; outfield players short sleeves.
            Material forearm = keeper ? rig.JerseyMaterial : skin;
            Material hand = keeper ? white : skin;
            // Side -1 builds the left arm and +1 the right; the side mirrors every x offset in
            // BuildArm.
            BuildArm(root, -1f, rig.JerseyMaterial, forearm, hand, out rig.LeftArm, out rig.LeftLowerArm, out rig.LeftHand);
            BuildArm(root, 1f, rig.JerseyMaterial, forearm, hand, out rig.RightArm, out rig.RightLowerArm, out rig.RightHand);

            // Legs and boots are separate parts moved on their own, as the non-humanoid poses
            // expect; the legs are the socks (the keeper's trousers), the thighs stay put.
            foreach (float side in new[] { -1f, 1f })
            {
                // Each side stores only its lower leg and its boot on the rig.
                string prefix = side < 0f ? "Left" : "Right";
                Transform leg;
                if (keeper)
                {
                    // The keeper's leg is one block from y -0.8 to -0.22 in trouser material, and
                    // it is the transform the rig moves.
                    leg = Part(root, prefix + "Leg", PrimitiveType.Cube, new Vector3(side * 0.18f, -0.51f, 0f), new Vector3(0.2f, 0.58f, 0.22f), rig.ShortsMaterial);
                }
                else
                {
                    // Only the sock becomes the rig's leg; the thigh and the skin knee stay fixed
                    // under the root.
                    Part(root, prefix + "Thigh", PrimitiveType.Cube, new Vector3(side * 0.18f, -0.34f, 0f), new Vector3(0.27f, 0.25f, 0.28f), rig.ShortsMaterial);
                    Part(root, prefix + "Knee", PrimitiveType.Cube, new Vector3(side * 0.18f, -0.5f, 0f), new Vector3(0.16f, 0.12f, 0.18f), skin);
                    leg = Part(root, prefix + "Sock", PrimitiveType.Cube, new Vector3(side * 0.18f, -0.67f, 0f), new Vector3(0.18f, 0.22f, 0.2f), rig.SocksMaterial);
                }
                // The boot is centred 0.08 forward so it sticks out as a toe. Its bottom is at
                // -0.96 (-0.88 - 0.08).
                Transform boot = Part(root, prefix + "Boot", PrimitiveType.Cube, new Vector3(side * 0.18f, -0.88f, 0.08f), new Vector3(0.25f, 0.16f, 0.39f), boots);
                if (side < 0f) { rig.LeftLeg = leg; rig.LeftBoot = boot; }
                else { rig.RightLeg = leg; rig.RightBoot = boot; }
            }
            return rig;
        }

        /// <summary>
        /// Shoulder pivot with the sleeve under it, and an elbow pivot holding the forearm and the
        /// hand, so both joints can bend.
        /// </summary>
        private static void BuildArm(Transform root, float side, Material sleeve, Material forearm, Material hand,
            out Transform arm, out Transform lowerArm, out Transform palm)
        {
            string prefix = side < 0f ? "Left" : "Right";
            // The shoulder sits at x ±0.42, outside the torso's half-width of 0.37, so the sleeve
            // clears the body.
            arm = Pivot(root, prefix + "Arm", new Vector3(side * 0.42f, 0.52f, 0f));
            Part(arm, prefix + "Sleeve", PrimitiveType.Cube, new Vector3(side * 0.03f, -0.14f, 0f), new Vector3(0.23f, 0.29f, 0.23f), sleeve);
            // The elbow is 0.3 below the shoulder. The forearm and hand are its children, so
            // bending lowerArm moves both.
            lowerArm = Pivot(arm, prefix + "LowerArm", new Vector3(side * 0.08f, -0.3f, 0f));
            Part(lowerArm, prefix + "Forearm", PrimitiveType.Cube, new Vector3(side * 0.01f, -0.16f, 0f), new Vector3(0.16f, 0.32f, 0.2f), forearm);
            // The hand centre at -0.325 sits just below the forearm's bottom at -0.32 (-0.16 -
            // 0.16).
            palm = Part(lowerArm, prefix + "Hand", PrimitiveType.Sphere, new Vector3(side * 0.04f, -0.325f, 0f), new Vector3(0.18f, 0.16f, 0.21f), hand);
        }

        private static Transform Pivot(Transform parent, string name, Vector3 position)
        {
            var pivot = new GameObject(name).transform;
            // With worldPositionStays false, the next line's position counts as local to the
            // parent.
            pivot.SetParent(parent, false);
            pivot.localPosition = position;
            return pivot;
        }

        private static Transform Part(Transform parent, string name, PrimitiveType type, Vector3 position, Vector3 scale, Material material)
        {
            GameObject part = RuntimePrimitive.CreateVisual(type);
            part.name = name;
            part.transform.SetParent(parent, false);
            part.transform.localPosition = position;
            part.transform.localScale = scale;
            // sharedMaterial puts the one given material on the part, so parts built with the same
            // material share it.
            part.GetComponent<Renderer>().sharedMaterial = material;
            return part.transform;
        }

        private static Material Named(Material material, string name)
        {
            material.name = name;
            return material;
        }

        private static Texture2D Swatch(Color color)
        {
            // A 1×1 sRGB texture with no mipmaps holds the single kit colour.
            var swatch = new Texture2D(1, 1, TextureFormat.RGBA32, false, false) { name = "UnifiedKit_Swatch" };
            swatch.SetPixels(new[] { color });
            // Apply uploads the pixel without building mipmaps and keeps the texture readable.
            swatch.Apply(false, false);
            return swatch;
        }

        private static Color SkinColor(PlayerSkinTone tone)
        {
            switch (tone)
            {
                case PlayerSkinTone.Fair: return new Color(1f, 0.82f, 0.67f);
                case PlayerSkinTone.Light: return new Color(0.92f, 0.69f, 0.53f);
                case PlayerSkinTone.Medium: return new Color(0.78f, 0.53f, 0.36f);
                case PlayerSkinTone.Brown: return new Color(0.64f, 0.4f, 0.27f);
                case PlayerSkinTone.Deep: return new Color(0.43f, 0.25f, 0.17f);
                // Any tone not listed above falls back to a mid skin colour instead of failing.
                default: return new Color(0.7f, 0.48f, 0.32f);
            }
        }
    }
}
