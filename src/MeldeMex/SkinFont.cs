/*
 * Five skin fonts; Count equals 5, one per font.
 */
namespace MeldeMex
{
public enum 					SkinFont
	{
	Normal,
	Bold,
	Italic,
	Title,
	Small,
	Count
	};
}
