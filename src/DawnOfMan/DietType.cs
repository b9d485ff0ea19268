/*
 * Three diets: Carnivore 0, Herbivore 1 and Omnivore 2.
 */
namespace DawnOfMan
{
	public enum DietType
	{
		Carnivore,
		Herbivore,
		Omnivore
	}
}
