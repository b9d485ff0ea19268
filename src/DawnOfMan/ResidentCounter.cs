/*
 * StringCounter showing the resident count for one gender and age, through ResidentIntCounter.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class ResidentCounter : StringCounter
  {
    public ResidentCounter(Gender gender, Age age) : base(new ResidentIntCounter(gender, age))
    {
    }
  }
}
