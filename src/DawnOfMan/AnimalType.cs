/*
 * Loads an animal species definition in three parts: the shared being data, up to ten age and
 * gender model prefabs, and an animal-specific State read from the same file. Getters then expose
 * diet, habitat, combat, production and domestication settings. getModel picks the most specific
 * prefab available, falling back to an age-only model and then to the base model. Domestic and
 * wild species differ in cold protection, help group, icon and shelter needs.
 */
using System;
using System.IO;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
    /// <summary>
    /// Each value is a distinct bit, so several products can be combined with a bitwise OR; for
    /// example Meat | Skin is 0x03.
    /// </summary>
    public enum ProductionFlags {
        Meat = 0x01,
        Skin = 0x02,
        Eggs = 0x04,
        Milk = 0x08,
        Bone = 0x10, 
    }

    public class AnimalType : BeingType {

        /// <summary>
        /// The State constructor fills in defaults, and load then overwrites them with the values
        /// from the definition file.
        /// </summary>
        private State mState = new State();
        
        public AnimalType() : base() {
        }

        /// <summary>
        /// base.load runs first so the being data and entity flags are in place before they are
        /// used here. The model loads are skipped when reusesModels() returns true.
        /// </summary>
        public override void load(string path) {
            base.load(path);
            string name = Util.lowerCaseToCamelCase(Path.GetFileNameWithoutExtension(path));
            string root = Path.GetDirectoryName(path);
            if (!reusesModels()) {
	            // Slot 0 is the base model and slots 1 to 3 are the age-only models in Age order.
	            // Slots 4 to 9 come in pairs per age, male before female. getModel indexes into
	            // exactly this layout.
	            mModels = new GameObject[10];
	            mModels[0] = loadModel(root, name, string.Empty, Age.Count, Gender.Count);
	            mModels[1] = loadModel(root, name, "Young", Age.Young, Gender.Count);
	            mModels[2] = loadModel(root, name, "Adult", Age.Adult, Gender.Count);
	            mModels[3] = loadModel(root, name, "Old", Age.Old, Gender.Count);
	            mModels[4] = loadModel(root, name, "YoungMale", Age.Young, Gender.Male);
	            mModels[5] = loadModel(root, name, "YoungFemale", Age.Young, Gender.Female);
	            mModels[6] = loadModel(root, name, "AdultMale", Age.Adult, Gender.Male);
	            mModels[7] = loadModel(root, name, "AdultFemale", Age.Adult, Gender.Female);
	            mModels[8] = loadModel(root, name, "OldMale", Age.Old, Gender.Male);
	            mModels[9] = loadModel(root, name, "OldFemale", Age.Old, Gender.Female);
            }
            // Deserialization happens after the models are loaded, and the domestic check below
            // runs after it. So a non-domestic species always ends with ColdProtection 5, whatever
            // its file says.
            Deserializer.deserializePath(path, mState);
            if (!hasAnyFlag(EntityFlags.Domestic)) {
                mState.ColdProtection = 5;
            }
        }

        /// <summary>
        /// Builds the path as root + "/Prefab" + filename + suffix; for example, root "a", filename
        /// "Deer" and suffix "Young" give "a/PrefabDeerYoung".
        /// </summary>
        private GameObject loadModel(string root, string filename, string suffix, Age age, Gender gender) {
            string path = root + "/Prefab" + filename + suffix;
            return ResourceUtil.tryLoad<GameObject>(path);
        }
        
        /// <summary>
        /// Only Air animals use the flying layer; every other environment value uses the regular
        /// animal layer.
        /// </summary>
        public override int getLayer() {
            return mState.EnvironmentType == EnvironmentType.Air ? GameConstants.FlyingAnimalsLayerIndex : GameConstants.AnimalsLayerIndex;
        }
        
        /// <summary>
        /// Omnivores pass both this check and isPredator, so they count as plant eaters and as
        /// predators.
        /// </summary>
        public bool canEatPlants() {
            return mState.DietType == DietType.Herbivore || mState.DietType == DietType.Omnivore;
        }
        
        public bool isPredator() {
            return mState.DietType == DietType.Carnivore || mState.DietType == DietType.Omnivore;
        }
        
        public DietType getDietType() {
            return mState.DietType;
        }
        
        public override EnvironmentType getEnvironmentType() {
            return mState.EnvironmentType;
        }
        
        public float getHuntRadius() {
            return mState.HuntRadius;
        }
        
        public float getAttackDamage() {
            return mState.AttackDamage;
        }
        
        public int getColdProtection() {
            return mState.ColdProtection;
        }
        
        /// <summary>
        /// Example: Age.Adult is 1, so the gender-specific slot is 4 + 2 + gender, which is slot 6
        /// or 7 (AdultMale or AdultFemale in load). If that slot is null, the age-only slot 1 + 1 =
        /// 2 ("Adult") is tried, and then slot 0.
        /// </summary>
        public GameObject getModel(Age age, Gender gender) {
        	int genderSpecificModel = 4 + ((int)age * 2) + (int)gender;
        	GameObject result = mModels[genderSpecificModel];
        	if (result != null) {
        		return result;
        	}
        	GameObject generalModel = mModels[1 + (int)age];
        	if (generalModel != null) {
        		return generalModel;
        	}
            return mModels[0];
        }
        
        public TechType getDomesticationTech() {
            return mState.DomesticationTech.Value;
        }
        
        public AnimalType getDomesticatedVariant() {
            return mState.DomesticatedVariant.Value;
        }
        
        public AnimalDefinition[] getGroups() {
            return mState.Groups;
        }
        
        public AnimalDefinition[] getLoners() {
            return mState.Loners;
        }

        /// <summary>
        /// Domestic status alone decides which help group the species is listed under.
        /// </summary>
        public override string getHelpGroup() {
        	if (hasAnyFlag(EntityFlags.Domestic)) {
	        	return "domestic_animals";
        	}
            return "wild_animals";
        }
        
        public EntityAmounts getRecurrentProduction() {
            return mState.RecurrentProduction;
        }
        
        /// <summary>
        /// The base time is divided by NutritionDecayFactor (default 1), so a larger factor means
        /// faster decay. A herbivore with factor 2 gets 1500 / 2 = 750; a carnivore with factor 1.5
        /// gets 1800 / 1.5 = 1200.
        /// </summary>
        public override float getNutritionDecayTime() {
        	if (mState.DietType == DietType.Herbivore) {
            	return 1500f / mState.NutritionDecayFactor;
            }
            return 1800f / mState.NutritionDecayFactor;
        }
        
        public override float getHydrationDecayTime() {
        	if (mState.DietType == DietType.Herbivore) {
            	return 1500f; 
            }
            return 1500f;
        }
        
        /// <summary>
        /// Only domestic animals need shelter, and commensal ones are exempt even when domestic.
        /// </summary>
        public bool requiresShelter() {
            return hasAnyFlag(EntityFlags.Domestic) && !hasAnyFlag(EntityFlags.Commensal);
        }

        public override Texture2D getHelpGroupIcon() {
        	if (hasAnyFlag(EntityFlags.Domestic)) {
	        	return GlobalResources.getIcon(Icon.DomesticAnimals);
        	}
        	return GlobalResources.getIcon(Icon.Animals);
        }
        
        public override bool isAlignedToFloor() {
            return true;
        }

        public float getProductionTime() {
            return mState.ProductionTime.Value;
        }

        /// <summary>
        /// The defaults describe a land herbivore with no cold protection; any field the file
        /// leaves out keeps its default.
        /// </summary>
        private class State { 
            public AnimalDefinition[] Groups;
            public AnimalDefinition[] Loners;
            public EnvironmentType EnvironmentType;
            public DietType DietType;
            public int ColdProtection;
            /// <summary>
            /// Used as the divisor in getNutritionDecayTime; the default of 1 leaves the base times
            /// unchanged.
            /// </summary>
            public float NutritionDecayFactor = 1f;
            
            public float HuntRadius;
            public float AttackDamage;
            
            public EntityTypeRef<TechType> DomesticationTech;
            public EntityTypeRef<AnimalType> DomesticatedVariant;
            
            public EntityAmounts RecurrentProduction;

            /// <summary>
            /// The default is 0.2 game years, which TimeValue stores as 0.2 * 4800 = 960 seconds;
            /// getProductionTime returns that value.
            /// </summary>
            public TimeValue ProductionTime = new TimeValue(.2f, TimeUnit.GameYear);

            public State() {
                ColdProtection = 0;
                HuntRadius = 100;
                AttackDamage = 20;
                DietType = DietType.Herbivore;
                EnvironmentType = EnvironmentType.Land;
                DomesticationTech = new EntityTypeRef<TechType>();
                DomesticatedVariant = new EntityTypeRef<AnimalType>();
            }
        }
    }
}
