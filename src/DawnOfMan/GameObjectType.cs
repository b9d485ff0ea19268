namespace DawnOfMan
{
	/// <summary>
	/// Models a resource type keeps, indexed by value; Item is the default model and Count is the
	/// number of models.
	/// </summary>
	public enum GameObjectType
	{
		Item,
		Crafting,
		Projectile,
		Storage,
		Count
	}
}
