/*
 * Gathers the crowd spectator clips found under one resource path. Each named slot gets the clip
 * whose name contains its token. Load returns the set only when every slot is filled.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Load is the only way to create this class. When it returns a set, every field below is
    /// non-null.
    /// </summary>
    internal sealed class CrowdAnimationSet
    {
        public readonly AnimationClip Idle;
        public readonly AnimationClip Wait;
        public readonly AnimationClip LookAround;
        public readonly AnimationClip Cheer;
        public readonly AnimationClip Clap;
        public readonly AnimationClip[] Angry;
        public readonly AnimationClip[] Complain;

        private CrowdAnimationSet(AnimationClip[] clips)
        {
            // Tokens are matched as lowercase substrings. Clip names may use any case, and extra
            // text around the token is allowed.
            Idle = Find(clips, "idle");
            Wait = Find(clips, "wait");
            LookAround = Find(clips, "look_around");
            Cheer = Find(clips, "cheer");
            Clap = Find(clips, "clap");
            Angry = new[] { Find(clips, "angry_01"), Find(clips, "angry_02"), Find(clips, "angry_03") };
            Complain = new[] { Find(clips, "complain_01"), Find(clips, "complain_02") };
        }

        public static CrowdAnimationSet Load(string resourcePath)
        {
            // Resources.LoadAll returns every clip under the path. Find then picks one clip per
            // token from that array.
            CrowdAnimationSet set = new CrowdAnimationSet(Resources.LoadAll<AnimationClip>(resourcePath));
            // A single missing clip makes the whole set null, so callers never deal with a partly
            // filled set.
            return set.Idle == null || set.Wait == null || set.LookAround == null || set.Cheer == null ||
                   set.Clap == null || ContainsNull(set.Angry) || ContainsNull(set.Complain)
                ? null
                : set;
        }

        /// <summary>
        /// Among clips whose name contains the token, the shortest name wins, and ties go to the
        /// ordinal-smaller name. For example, "Idle" beats "Idle_Long". Returns null when nothing
        /// matches.
        /// </summary>
        private static AnimationClip Find(AnimationClip[] clips, string token)
        {
            AnimationClip selected = null;
            for (int i = 0; i < clips.Length; i++)
            {
                AnimationClip clip = clips[i];
                if (clip == null || !clip.name.ToLowerInvariant().Contains(token))
                {
                    continue;
                }

                if (selected == null ||
                    clip.name.Length < selected.name.Length ||
                    (clip.name.Length == selected.name.Length &&
                     string.CompareOrdinal(clip.name, selected.name) < 0))
                {
                    selected = clip;
                }
            }

            return selected;
        }

        private static bool ContainsNull(AnimationClip[] clips)
        {
            foreach (AnimationClip clip in clips)
            {
                if (clip == null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
