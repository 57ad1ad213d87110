using System.Collections.Generic;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The imported humanoid footballer (outfield or goalkeeper model). Its kit materials are
    /// copied and tinted with the kit colours, its humanoid bones fill the rig, and the clips
    /// stored with the model feed the animation library. When the model is not in Resources,
    /// TryBuild reports false and the caller builds the unified model instead.
    /// </summary>
    public static class BipedFootballerModel
    {
        private const string OutfieldModelPath = "Characters/Parowczak";
        private const string GoalkeeperModelPath = "Characters/ParowczakKeeper";
        private const string GenericKitAtlasPath = "Textures/Kits/FootballKitAtlas";
        /// <summary>Model height in the player's local units; the feet rest on the root.</summary>
        private const float ModelHeight = 2f;

        private enum KitSlot { None, Jersey, Shorts, Trim, Socks }

        /// <summary>
        /// Everything a player of this kit may load: both footballer models and the kit atlases
        /// the unified model falls back to, so they can be loaded ahead of the match.
        /// </summary>
        public static IEnumerable<string> ResourcePathsForKit(TeamKit kit)
        {
            yield return OutfieldModelPath;
            yield return GoalkeeperModelPath;
            yield return $"Textures/Kits/{kit.NationalTeam}{(kit.IsAway ? "Away" : string.Empty)}KitAtlas2026";
            yield return GenericKitAtlasPath;
        }

        public static bool TryBuild(Transform root, PlayerState player, TeamKit kit, out ModularPlayerRig rig)
        {
            rig = null;
            string path = player.IsGoalkeeper ? GoalkeeperModelPath : OutfieldModelPath;
            GameObject source = Resources.Load<GameObject>(path);
            if (source == null)
            {
                return false;
            }

            GameObject model = Object.Instantiate(source, root);
            model.name = "BipedFootballer";
            Animator animator = model.GetComponentInChildren<Animator>(true);
            Transform leftLeg = Bone(animator, HumanBodyBones.LeftUpperLeg);
            Transform rightLeg = Bone(animator, HumanBodyBones.RightUpperLeg);
            Transform leftFoot = Bone(animator, HumanBodyBones.LeftFoot);
            Transform rightFoot = Bone(animator, HumanBodyBones.RightFoot);
            // The poses move both legs and both feet, so a model without them is unusable.
            if (leftLeg == null || rightLeg == null || leftFoot == null || rightFoot == null || !FitToRoot(root, model.transform))
            {
                Debug.LogWarning($"[BipedFootballerModel] Resources/{path} has no humanoid legs or no geometry.");
                Release(model);
                return false;
            }
            // The bones are posed by the player view, so the animator must not drive them.
            animator.runtimeAnimatorController = null;
            animator.applyRootMotion = false;

            bool keeper = player.IsGoalkeeper;
            rig = new ModularPlayerRig
            {
                UsesHumanoidRig = true,
                GroundOffset = 0f,
                JerseyColor = keeper ? kit.GoalkeeperShirt : kit.Shirt,
                ShortsColor = keeper ? kit.GoalkeeperTrousers : kit.Shorts,
                TrimColor = keeper ? Color.white : kit.Trim,
                SocksColor = keeper ? kit.GoalkeeperTrousers : kit.Socks,
                LeftEye = Bone(animator, HumanBodyBones.LeftEye),
                RightEye = Bone(animator, HumanBodyBones.RightEye),
                LeftLeg = leftLeg,
                RightLeg = rightLeg,
                LeftLowerLeg = Bone(animator, HumanBodyBones.LeftLowerLeg),
                RightLowerLeg = Bone(animator, HumanBodyBones.RightLowerLeg),
                LeftBoot = leftFoot,
                RightBoot = rightFoot,
                HeadPivot = Bone(animator, HumanBodyBones.Head),
                LeftArm = Bone(animator, HumanBodyBones.LeftUpperArm),
                RightArm = Bone(animator, HumanBodyBones.RightUpperArm),
                LeftLowerArm = Bone(animator, HumanBodyBones.LeftLowerArm),
                RightLowerArm = Bone(animator, HumanBodyBones.RightLowerArm),
                LeftHand = Bone(animator, HumanBodyBones.LeftHand),
                RightHand = Bone(animator, HumanBodyBones.RightHand)
            };
            ApplyKit(model, rig);
            // Added after fitting, so the captured rest pose is the fitted one.
            rig.GoalkeeperAnimations = BuildAnimations(animator.gameObject, path);
            return true;
        }

        private static Transform Bone(Animator animator, HumanBodyBones bone)
        {
            return animator != null && animator.isHuman ? animator.GetBoneTransform(bone) : null;
        }

        /// <summary>Scales the model to the standard height and stands its lowest point on the root.</summary>
        private static bool FitToRoot(Transform root, Transform model)
        {
            if (!TryBounds(model, out Bounds bounds) || bounds.size.y <= Mathf.Epsilon)
            {
                return false;
            }

            float localHeight = bounds.size.y / Mathf.Max(root.lossyScale.y, 0.0001f);
            model.localScale *= ModelHeight / localHeight;
            TryBounds(model, out bounds);
            model.position += Vector3.up * (root.position.y - bounds.min.y);
            return true;
        }

        private static bool TryBounds(Transform model, out Bounds bounds)
        {
            bounds = default;
            bool found = false;
            foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
            {
                if (found) bounds.Encapsulate(renderer.bounds);
                else { bounds = renderer.bounds; found = true; }
            }
            return found;
        }

        /// <summary>
        /// Model materials are matched to kit parts by name and replaced by tinted copies, one per
        /// part; the neutral textures take the colour. A part the model lacks still gets a plain
        /// material, because the player view recolours all four.
        /// </summary>
        private static void ApplyKit(GameObject model, ModularPlayerRig rig)
        {
            var copies = new Dictionary<KitSlot, Material>();
            foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    KitSlot slot = materials[i] != null ? SlotFor(materials[i].name) : KitSlot.None;
                    if (slot == KitSlot.None) continue;
                    if (!copies.TryGetValue(slot, out Material copy))
                    {
                        copy = new Material(materials[i]) { name = materials[i].name + "_" + slot };
                        SetColor(copy, ColorFor(slot, rig));
                        copies.Add(slot, copy);
                    }
                    materials[i] = copy;
                }
                renderer.sharedMaterials = materials;
            }

            rig.JerseyMaterial = Copy(copies, KitSlot.Jersey, rig);
            rig.ShortsMaterial = Copy(copies, KitSlot.Shorts, rig);
            rig.TrimMaterial = Copy(copies, KitSlot.Trim, rig);
            rig.SocksMaterial = Copy(copies, KitSlot.Socks, rig);
        }

        private static Material Copy(Dictionary<KitSlot, Material> copies, KitSlot slot, ModularPlayerRig rig)
        {
            return copies.TryGetValue(slot, out Material copy) ? copy : MaterialFactory.Lit(ColorFor(slot, rig));
        }

        private static KitSlot SlotFor(string materialName)
        {
            string name = materialName.ToLowerInvariant();
            if (name.Contains("jersey") || name.Contains("shirt")) return KitSlot.Jersey;
            if (name.Contains("short") || name.Contains("trouser")) return KitSlot.Shorts;
            if (name.Contains("sock")) return KitSlot.Socks;
            if (name.Contains("trim") || name.Contains("collar") || name.Contains("cuff")) return KitSlot.Trim;
            return KitSlot.None;
        }

        private static Color ColorFor(KitSlot slot, ModularPlayerRig rig)
        {
            switch (slot)
            {
                case KitSlot.Jersey: return rig.JerseyColor;
                case KitSlot.Shorts: return rig.ShortsColor;
                case KitSlot.Trim: return rig.TrimColor;
                default: return rig.SocksColor;
            }
        }

        private static void SetColor(Material material, Color color)
        {
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", color);
            if (material.HasProperty("_Color")) material.SetColor("_Color", color);
        }

        /// <summary>
        /// The clips imported with the model, matched by name; returns null when the model carries
        /// none, so the player view keeps its procedural poses.
        /// </summary>
        private static GoalkeeperAnimationLibrary BuildAnimations(GameObject target, string path)
        {
            AnimationClip[] clips = Resources.LoadAll<AnimationClip>(path);
            if (clips.Length == 0)
            {
                return null;
            }

            GoalkeeperAnimationLibrary library = target.AddComponent<GoalkeeperAnimationLibrary>();
            library.Configure(
                Clip(clips, "divingsave"), Clip(clips, "divingsave2"), Clip(clips, "groundpass"),
                Clip(clips, "sidestep"), Clip(clips, "sidestep2"), Clip(clips, "happyidle"),
                Clip(clips, "groundcatch"), Clip(clips, "bodycatch"), Clip(clips, "highcatch"),
                Clip(clips, "defendingidle"), Clip(clips, "defendingidle2"), Clip(clips, "dropkick"),
                Clip(clips, "placingball"), Clip(clips, "placingball2"));
            library.ConfigureTackles(
                Clip(clips, "soccertackle"), Clip(clips, "soccertackle2"), Clip(clips, "soccertackle3"),
                Clip(clips, "standingup"));
            library.ConfigureOutfieldPresentation(
                Clip(clips, "angry1"), Clip(clips, "angry2"), Clip(clips, "angry3"),
                Clip(clips, "complain1"), Clip(clips, "complain2"), Clip(clips, "cry"),
                Clip(clips, "alternateidle"), Clip(clips, "run"));
            return library;
        }

        /// <summary>
        /// The shortest clip whose name, lower-cased and without separators, contains the token,
        /// so "divingsave" picks "Diving_Save" over "Diving_Save_2".
        /// </summary>
        private static AnimationClip Clip(AnimationClip[] clips, string token)
        {
            AnimationClip selected = null;
            int selectedLength = int.MaxValue;
            foreach (AnimationClip clip in clips)
            {
                if (clip == null) continue;
                string name = clip.name.ToLowerInvariant().Replace("_", string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty);
                if (name.Contains(token) && name.Length < selectedLength)
                {
                    selected = clip;
                    selectedLength = name.Length;
                }
            }
            return selected;
        }

        private static void Release(GameObject model)
        {
            model.SetActive(false);
            if (Application.isPlaying) Object.Destroy(model);
            else Object.DestroyImmediate(model);
        }
    }
}
