/*
 * Generation options AdultAnimals (1) and FemaleAnimals (2) combine to 3.
 */
namespace DawnOfMan
{
	public enum GenerationFlags
	{
		None = 0,
		AdultAnimals = 1,
		FemaleAnimals = 2
	}
}
