/*
 * Three particle time-scale options, with None as zero.
 */
namespace MeldeMex
{
public enum                 ParticleTimeScale
	{
	None,
	Full,
	Partial
	};
}
