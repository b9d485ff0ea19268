/*
 * Interface for anything that reports a whole-number count through getCount.
 */
namespace DawnOfMan
{
public interface                IntCounter
    {
    int                             getCount();
    }
}
