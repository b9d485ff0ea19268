/*
 * Three wall model pieces; Count, 3, follows them.
 */
namespace DawnOfMan
{
public enum WallModel
{
    Diagonal,
    Corner90,
    Triple,
    Count
};
}
