/*
 * Returns the StringList entry keyed "gender_" plus camelCaseToLowerCase of the Gender name.
 */
using MeldeMex;

namespace DawnOfMan
{
  public static class GenderUtil
  {
    public static string getGenderString(Gender gender)
    {
      return StringList.get("gender_" + Util.camelCaseToLowerCase(gender.ToString()));
    }
  }
}
