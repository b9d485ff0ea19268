/*
 * NoTasks (1) and NoOutfitChange (2) are separate bits, so together they make 3.
 */
namespace DawnOfMan
{
    public enum BehaviorFlags
    {
        None = 0,
        NoTasks = 1,
        NoOutfitChange = 2,
    }
}
