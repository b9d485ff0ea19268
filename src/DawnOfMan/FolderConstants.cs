/*
 * Subfolder names; Profile and Settings are appended to the files folder.
 */
namespace DawnOfMan
{
  public class FolderConstants
  {
    public const string Saves = "Saves";
    public const string Profile = "Profile";
    public const string Settings = "Settings";
  }
}
