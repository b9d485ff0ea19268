/*
 * Builds localization keys from an age, and optionally a gender, and looks the display text up in
 * StringList. Each key joins a fixed "animal_" or "human_" prefix to the enum names converted by
 * Util.camelCaseToLowerCase. When both are given, the gender comes before the age.
 */
using MeldeMex;

namespace DawnOfMan {
    public static class AgeUtil {

	    public static string getAnimalAgeString(Age age) {
            return StringList.get("animal_age_" + Util.camelCaseToLowerCase(age.ToString()));
        }
        
        public static string getHumanAgeString(Age age) {
            return StringList.get("human_age_" + Util.camelCaseToLowerCase(age.ToString()));
        }
        
        public static string getHumanAgeString(Gender gender, Age age) {
            return StringList.get("human_" + Util.camelCaseToLowerCase(gender.ToString()) + "_" + Util.camelCaseToLowerCase(age.ToString()));
        }
        
        public static string getAnimalAgeString(Gender gender, Age age) {
            return StringList.get("animal_" + Util.camelCaseToLowerCase(gender.ToString()) + "_" + Util.camelCaseToLowerCase(age.ToString()));
        }
    }
}
