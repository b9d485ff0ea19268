/*
 * Two pulling states, with Idle as zero and therefore the default.
 */
namespace DawnOfMan
{
public enum PullingState
    {
    Idle,
    Moving
}
}
