/*
 * Three skin sounds, with Click first; Count equals 3.
 */
namespace MeldeMex
{
public enum                 	SkinSound
	{
	Click,
	Toggle,
	Cancel,

	Count
	};
}
