/*
 * Three particle states: Running is zero, then Stopping and WaitingToDestroy.
 */
namespace MeldeMex
{
public enum					ParticleState
	{
	Running,
	Stopping,
	WaitingToDestroy
	};
}
