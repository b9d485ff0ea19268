/*
 * Forwards Unity's frame, fixed-step, GUI, focus and quit callbacks to the GameManager singleton.
 * Once ErrorManager reports an error, game work stops and only the error display keeps rendering
 * and updating. Update passes unscaled time, while FixedUpdate passes Unity's scaled step.
 */
using System.Collections;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {

	public class GameBehaviour : MonoBehaviour {

		private void OnGUI() {
			ErrorManager.render();
			
			// Layout events are skipped, so GameManager.onGui runs only for repaint and input
			// events and not twice per GUI pass.
			if(!ErrorManager.hasErrorOcurred() && Event.current.type != EventType.Layout) {
				Singleton<GameManager>.Instance.onGui();
			}
		}

		private void FixedUpdate() {
			if(!ErrorManager.hasErrorOcurred()) {
				Singleton<GameManager>.Instance.fixedUpdate(Time.deltaTime);
				
				if(Singleton<GameManager>.Instance.isEndOfFramePending()) {
					StartCoroutine(onEndOfFrame());
				}
			}
		}

		private void Update() {
			ErrorManager.update(Time.unscaledDeltaTime);

			if(!ErrorManager.hasErrorOcurred()) {
				Singleton<GameManager>.Instance.update(Time.unscaledDeltaTime);
			}
		}

		private void OnApplicationFocus(bool focusStatus) {
			// When focus returns, the user's vsync and frame cap are restored, but only once
			// Settings is ready. When focus is lost, vsync is turned off and the frame rate is
			// capped at 60.
			if(focusStatus) {
				if(Singleton<Settings>.Instance.isReady()) {
					QualitySettings.vSyncCount	= Singleton<Settings>.Instance.getVSync() ? 1 : 0;
					Application.targetFrameRate	= Singleton<Settings>.Instance.getFpsLimit();
				}
			} else {
				QualitySettings.vSyncCount		= 0;
				Application.targetFrameRate		= 60;
			}
		}
		
		private IEnumerator onEndOfFrame() {
			yield return new WaitForEndOfFrame();
			
			Singleton<GameManager>.Instance.onEndOfFrame();
		}

		private void OnApplicationQuit() {
			Singleton<GameManager>.Instance.onQuit();
		}
	}
}
