/*
 * Two-way choice between loading and saving, with Load as 0.
 */
namespace DawnOfMan
{
public enum                 LoadSaveMode
	{
	Load,
	Save
	};
}
