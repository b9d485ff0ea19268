using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

	/**
	 * Attached to the main game camera object so that we can enable post-processing per scene.
	 * 
	 * Note: I don't use the UnityStandardPostEffects package because it does not gives us a lot of control.
	 */
	public class PostEffectBehaviour : MonoBehaviour {

		private Material mMaterial;
		
		private void OnRenderImage(RenderTexture src, RenderTexture dest) {
			// With no material set, nothing is blitted to the destination.
			if(mMaterial != null) {
				Graphics.Blit(src, dest, mMaterial);
			}
		}

		public static void enable(Material material) {
			// The camera object needs a PostEffectBehaviour component.
			PostEffectBehaviour behaviour	= TransientSingleton<GameCamera>.CurrentInstance.getCameraObject().GetComponent<PostEffectBehaviour>();
			behaviour.enabled				= true;	// assumes enable was initially false
			behaviour.mMaterial				= material;
		}
		
		public static void disable() {
			GameObject camera				= TransientSingleton<GameCamera>.CurrentInstance.getCameraObject();
			PostEffectBehaviour behaviour	= camera.GetComponent<PostEffectBehaviour>();
			behaviour.enabled				= false;	// assumes enable was initially true
		}
	}
}
