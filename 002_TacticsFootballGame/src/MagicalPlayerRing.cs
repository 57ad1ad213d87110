/*
 * Spins, throbs and scales a ring from one sine of unscaled time, offset by a random phase so
 * rings don't pulse together: glyph spin runs 12 to 19 degrees per second, light 0.7 to 1.15 times
 * its starting intensity, and scale 0.97 to 1.035 of the scale captured by Initialize, which must
 * therefore run first.
 */
using UnityEngine;

namespace TacticsFootball.Game
{
    internal sealed class MagicalPlayerRing : MonoBehaviour
    {
        private Transform _glyph;
        private Light _light;
        private float _baseLightIntensity;
        private float _phase;
        private Vector3 _baseScale;

        public void Initialize(Transform glyph, Light markerLight)
        {
            _glyph = glyph;
            _light = markerLight;
            _baseLightIntensity = markerLight != null ? markerLight.intensity : 0f;
            _phase = Random.Range(0f, Mathf.PI * 2f);
            _baseScale = transform.localScale;
        }

        private void Update()
        {
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 3.8f + _phase);
            if (_glyph != null)
            {
                _glyph.Rotate(0f, 0f, (12f + pulse * 7f) * Time.unscaledDeltaTime, Space.Self);
            }

            if (_light != null)
            {
                _light.intensity = _baseLightIntensity * Mathf.Lerp(0.7f, 1.15f, pulse);
            }

            transform.localScale = _baseScale * Mathf.Lerp(0.97f, 1.035f, pulse);
        }
    }
}
