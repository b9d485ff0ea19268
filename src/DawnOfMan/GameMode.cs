namespace DawnOfMan {
	public abstract class GameMode {
		
		public abstract bool isSingleSave();
		public abstract bool isPauseAllowed();
		public abstract bool hasEraIndependentAttackers();
		public abstract bool hasTechConfirmTexts();
		public abstract SaveType getSaveType();
		public abstract float getRaiderFactor();
		public abstract bool shouldDefendAnimalsInSameHerd();
	}

	/// <summary>
	/// Hardcore allows pausing but keeps a single save, and raiders are 1.5 times as strong as the
	/// base factor.
	/// </summary>
	public class GameModeHardcore : GameMode {
		public override bool isSingleSave() {
			return true;
		}
		public override bool isPauseAllowed() {
			return true;
		}
		public override SaveType getSaveType() {
			return SaveType.Hardcore;
		}
		public override bool hasEraIndependentAttackers() {
			return true;
		}
		public override bool hasTechConfirmTexts() {
			return false;
		}
		public override float getRaiderFactor() {
			return 1.5f;
		}
		public override bool shouldDefendAnimalsInSameHerd() {
			return true;
		}
	}
}
