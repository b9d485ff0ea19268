/*
 * A state with no behaviour of its own that lets the being be neither alive nor active.
 */
namespace DawnOfMan {
	public class BeingStateDeadInactive : BeingState {
		public BeingStateDeadInactive() {
		}

		public static BeingStateDeadInactive create() {
			return new BeingStateDeadInactive ();
		}

		public override bool requiresAlive() {
			return false;
		}

		public override bool requiresActive() {
			return false;
		}
	}
}
