/*
 * Holds string tags as constants: one session value, one prefab value, and anchor names for doors,
 * block nodes, resources, humans, animals, ropes, props, targets, hands and back.
 */
namespace DawnOfMan
{
public static class             TagConstants
    {
    #region Contants

	//--- Session:
	public const string Load = "Load";

    //--- Prefab:
    public const string Placard = "Placard";

    //--- Anchors:
    public const string DoorAnchor = "DoorAnchor";
    public const string BlockNodeAnchor = "BlockNodeAnchor";
    public const string ResourceAnchor = "ResourceAnchor";
    public const string HumanAnchor = "HumanAnchor";
    public const string AnimalAnchor = "AnimalAnchor";
    public const string RopeAnchor = "RopeAnchor";
    public const string PropAnchor = "PropAnchor";
    public const string TargetAnchor = "TargetAnchor";
	public const string HandAnchorRight = "HandAnchorRight";
	public const string HandAnchorLeft = "HandAnchorLeft";
	public const string BackAnchor = "BackAnchor";
	
	//--- Props
	public const string HandPropRight = "(HandPropRight)";
	public const string HandPropLeft = "(HandPropLeft)";
	public const string BackProp = "(PropBack)";
	public const string Prop = "(Prop)";

	#endregion
    }
}
