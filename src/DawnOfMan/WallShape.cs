/*
 * Assembly-internal choice of two wall shapes; Count equals 2.
 */
namespace DawnOfMan
{
internal enum WallShape
{
    LinearA,
    LinearB,
    Count
};
}
