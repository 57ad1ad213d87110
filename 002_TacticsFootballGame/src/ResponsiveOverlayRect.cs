/*
 * Fits a RectTransform inside its parent by uniform scaling, keeping its design size as sizeDelta.
 * Configure has to run first; until then Apply returns early. LateUpdate reapplies the fit only
 * when the parent's size changes.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Keeps generated RectTransform overlays anchored even when one prefab is used at different
    /// phone/tablet/desktop aspect ratios.
    /// </summary>
    internal sealed class ResponsiveOverlayRect : MonoBehaviour
    {
        private RectTransform _rect;
        private RectTransform _parent;
        private Vector2 _designSize;
        private Vector2 _lastParentSize;

        public void Configure(Vector2 designSize)
        {
            _rect = (RectTransform)transform;
            _parent = transform.parent as RectTransform;
            _designSize = designSize;
            Apply();
        }

        private void LateUpdate()
        {
            // Compares against the last size that was applied successfully, so a zero-size parent
            // is retried every frame.
            if (_parent != null && _parent.rect.size != _lastParentSize)
                Apply();
        }

        private void Apply()
        {
            if (_rect == null || _parent == null || _designSize.x <= 0f || _designSize.y <= 0f) return;
            Vector2 parentSize = _parent.rect.size;
            if (parentSize.x <= 0f || parentSize.y <= 0f) return;
            _lastParentSize = parentSize;
            _rect.sizeDelta = _designSize;
            // Takes the tighter of 90 % of the width and 94 % of the height. A design of 800 × 600
            // in a 1600 × 900 parent gives min(1.8, 1.41) = 1.41.
            float scale = Mathf.Min(parentSize.x * 0.9f / _designSize.x, parentSize.y * 0.94f / _designSize.y);
            // The 0.01 floor keeps the scale from reaching zero.
            _rect.localScale = Vector3.one * Mathf.Max(0.01f, scale);
        }
    }
}
