/*
 * Reports EntityManager's count for one SubCategory, queried on every getCount call rather than
 * stored.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class SubCategoryIntCounter : IntCounter
  {
    private SubCategory mSubCategory;

    public SubCategoryIntCounter(SubCategory subCategory)
    {
      mSubCategory = subCategory;
    }

    public int getCount()
    {
      return EntityManager.CurrentInstance.getSubCategoryCount(mSubCategory);
    }
  }
}
