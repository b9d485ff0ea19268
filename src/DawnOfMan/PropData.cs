/*
 * Pairs a scene GameObject with the Minable it represents, handing both back unchanged through
 * getters.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class PropData {
		GameObject mGameObject;
		Minable mMinable;

		public PropData(GameObject gameObject, Minable minable) {
			mGameObject = gameObject;
			mMinable = minable;
		}

		public GameObject getGameObject() {
			return mGameObject;
		}

		public Minable getMinable() {
			return mMinable;
		}
	}
}
