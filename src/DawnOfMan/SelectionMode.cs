/*
 * Five selection modes, valued 0 to 4 in declaration order.
 */
namespace DawnOfMan
{
public enum                 SelectionMode
	{
	Arrow,
	Circle,
    SeparateOutline,
	Simple,
	Tinted
	};
}
