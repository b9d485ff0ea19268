namespace DawnOfMan
{
/// <summary>
/// What the load/save panel is for: picking a save to load or a file to save to.
/// </summary>
public enum LoadSaveMode
	{
	Load,
	Save
	};
}
