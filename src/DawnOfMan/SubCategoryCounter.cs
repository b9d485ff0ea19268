/*
 * StringCounter over a SubCategoryIntCounter for one subcategory.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class SubCategoryCounter : StringCounter
  {
    public SubCategoryCounter(SubCategory subCategory) : base(new SubCategoryIntCounter(subCategory))
    {
    }
  }
}
