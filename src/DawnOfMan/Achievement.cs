/*
 * Loads achievement definitions from a data file and checks them one at a time, unlocking those
 * whose condition holds. AchievementManager.init must run before tick. It registers the condition
 * types with the deserializer and fills the achievement array, and each Achievement fills its own
 * id, condition and optional scenario category. tick checks one achievement per call and reports
 * unlocks to GameApi, so the whole list is covered over as many ticks as there are entries.
 */
using MeldeMex;

namespace DawnOfMan {
    public class Achievement : SelfSerializable {
        /// <summary>
        /// Holds all deserialized data. serialize writes nothing, so this object is only ever read
        /// from the definitions file.
        /// </summary>
        private Achievement.State mState = new Achievement.State();

        public Achievement() {
        }

        /// <summary>
        /// An achievement with no condition can never be earned. The category check runs first and
        /// short-circuits, so the condition is evaluated only when the current scenario matches.
        /// </summary>
        public bool evaluate() {
            if (this.mState.Condition != null) {
                return this.evaluateScenarioCategory() && this.mState.Condition.evaluate(EventReason.Update);
            }
            return false;
        }

        private bool evaluateScenarioCategory() {
            // Count is the "any category" marker and also the default in State, so an achievement
            // with no category applies in every scenario, even when no scenario is running.
            if (this.mState.ScenarioCategory == DawnOfMan.ScenarioCategory.Count) {
                return true;
            }
            if (Scenario.CurrentInstance != null && Scenario.CurrentInstance.getCategory() == this.mState.ScenarioCategory) {
                return true;
            }
            return false;
        }

        public void serialize(Serializer serializer, SerializerState serialzerState) {
        }

        public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
            deserializer.deserialize(this.mState, deserializerState);
        }

        public string getId() {
            return this.mState.Id;
        }

        public string getName() {
            // Name and description are string-table lookups keyed by id: an id "x" uses the keys
            // achievement_x and achievement_x_description.
            return StringList.get("achievement_" + this.mState.Id);
        }

        public string getDescription() {
            return StringList.get("achievement_" + this.mState.Id + "_description");
        }

        private class State {
            public string Id;
            public LogicalCondition Condition;
            public ScenarioCategory ScenarioCategory = DawnOfMan.ScenarioCategory.Count;
        }
    }

    public class AchievementManager : Singleton<AchievementManager> {
        private int mNextAchievementToCheck;
        private AchievementManager.State mState = new AchievementManager.State();

        public AchievementManager() {
        }

        public void init() {
            Deserializer deserializer = new Deserializer("Main/Achievements/achievement_definitions", null);
            // Condition types must be registered before deserializing, because each achievement's
            // Condition field is read as one of them.
            LogicalCondition.addAllToDeserializer(deserializer);
            deserializer.deserialize(this.mState, new DeserializerState());
        }

        public void tick() {
            if (this.mState.Achievements != null) {
                // Checks one achievement per call, in round-robin order. With 3 achievements the
                // index goes 0, 1, 2, 0, and so on.
                Achievement achievement = this.mState.Achievements[this.mNextAchievementToCheck];
                GameApi instance = GameApi.Instance;
                // Achievements that are already unlocked are skipped before their condition is
                // evaluated.
                if (!instance.isAchievementUnlocked(achievement.getId()) && achievement.evaluate()) {
                    instance.unlockAchievement(achievement.getId());
                }
                this.mNextAchievementToCheck = (this.mNextAchievementToCheck + 1) % this.mState.Achievements.Length;
            }
        }

        public int getAchievementCount() {
            if (this.mState.Achievements != null) {
                return this.mState.Achievements.Length;
            }
            return 0;
        }

        public Achievement getAchievement(int i) {
            return this.mState.Achievements[i];
        }

        private class State {
            public Achievement[] Achievements;
        }
    }
}
