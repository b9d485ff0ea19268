/*
 * Physical entity type named by its constructor and selected with the arrow mode.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class DetailEntityType : PhysicalEntityType
	{
		public DetailEntityType( string name )
		{
			mName = name;
		}

		public override SelectionMode getSelectionMode()
		{
			return SelectionMode.Arrow;
		}
	}
}
