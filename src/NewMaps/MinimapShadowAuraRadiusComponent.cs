/*
 * Pulses the alpha of a minimap radius ring down and up in a loop while the minimap is active.
 * Awake finds the "Radius" child image, and Init then scales it evenly on all axes.
 */
using Fusion;
using UnityEngine;
using UnityEngine.UI;

namespace LycansNewRoles.NewMaps
{
    public class MinimapShadowAuraRadiusComponent : MonoBehaviour
    {
        private Image _radius;

        /// <summary>
        /// Fade direction; it starts false, so the first frames fade down from the image's starting
        /// alpha.
        /// </summary>
        private bool ColorsUp = false;

        private void Awake()
        {
            _radius = transform.Find("Radius").GetComponent<Image>();
        }

        public void Init(float radiusScale)
        {
            _radius.transform.localScale = new Vector3(radiusScale, radiusScale, radiusScale);
        }

        private void Update()
        {
            if (Plugin.Minimap.State == MinimapComponent.MinimapState.Inactive)
            {
                return;
            }

            float t = Time.deltaTime;

            if (ColorsUp)
            {
                // Alpha moves by one third per second, so a full sweep between 0 and 0.3 takes
                // about 0.9 seconds.
                _radius.color = new Color(_radius.color.r, _radius.color.g, _radius.color.b, _radius.color.a + t / 3);

				if (_radius.color.a >= 0.3)
				{
                    ColorsUp = false;
				}
            }
            else
            {
                _radius.color = new Color(_radius.color.r, _radius.color.g, _radius.color.b, _radius.color.a - t / 3);

                // Nothing clamps alpha, so it can pass 0 or 0.3 by up to one frame's step before
                // the direction flips.
                if (_radius.color.a <= 0)
                {
                    ColorsUp = true;
                }
            }
        }
    }
}
