/*
 * Keeps a directional light and a screen-space lighting material in step: setting the light's
 * intensity also writes the curve-mapped value into the material's _LightIntensity property.
 */
using UnityEngine;

namespace Glade.Map.Client {
	/// <summary>
	/// Scales the lighting intensity of a directional light allong with an AnimationCurve evaluation
	/// </summary>
	public class PostEffectLightingIntensityScaler : MonoBehaviour {

		public Material ScreenspaceLightingPostEffect;
		public AnimationCurve IntensityCurve;

		public Light mainDirectionalLight;
		
		void Start() {
			// Falls back to a Light on the same object when none is assigned.
			if (mainDirectionalLight == null) {
				mainDirectionalLight = GetComponent<Light>();
			}
		}

		public float GetLightIntensity() {
			return mainDirectionalLight.intensity;
		}
		
		public void SetLightIntensity(float intensity) {
			mainDirectionalLight.intensity = intensity;
			UpdateScreenspaceLightIntensity();
		}

		public void UpdateScreenspaceLightIntensity() {
			SetScreenspaceLightingIntensity(IntensityCurve.Evaluate(mainDirectionalLight.intensity));
		}

		public void SetScreenspaceLightingIntensity(float intensity) {
			ScreenspaceLightingPostEffect.SetFloat("_LightIntensity", intensity);
		}

		public float GetScreenspaceLightingIntensity() {
			return ScreenspaceLightingPostEffect.GetFloat("_LightIntensity");
		}
	}
}
