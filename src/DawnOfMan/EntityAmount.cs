/*
 * Pairs an entity type reference with an integer amount and converts to and from the text form
 * "id:amount", the form used when amounts are read from definition files.
 */
using UnityEngine;
using System;
using MeldeMex;

namespace DawnOfMan
{
	public class EntityAmount : StringSerializable
	{
		private EntityTypeRef<EntityType> mEntityType;
		private int mAmount;

		public EntityAmount()
		{
			
		}

		public EntityAmount( EntityType entityType, int amount )
		{
			mEntityType = new EntityTypeRef<EntityType>( entityType );
			mAmount = amount;
		}

		public EntityAmount( string entityTypeId, int amount )
		{
			mEntityType = new EntityTypeRef<EntityType>( entityTypeId );
			mAmount = amount;
		}

		public override string ToString()
		{
			return toString();
		}

		public string toString()
		{
			return mEntityType.Value.getId() + ":" + mAmount;
		}
		
		/// <summary>
		/// Needs exactly one colon: "a:3" sets type a and amount 3, "a:3:4" throws, and a
		/// non-integer amount makes int.Parse throw.
		/// </summary>
		public void fromString( string str )
		{
			string[] tokens = str.Split( ':' );
			if( tokens.Length != 2 )
			{
				throw new GameException( "Invalid entity amount string: '"+str+"'" );
			}
			mEntityType = new EntityTypeRef<EntityType>(tokens[0]);
			mAmount = int.Parse( tokens[1] );
		}
		
		public EntityType getEntityType()
		{
			return mEntityType.Value;
		}

		public ResourceType getResourceType()
		{
			// This is a direct cast, so a type that is not a ResourceType throws instead of
			// yielding null.
			return (ResourceType) mEntityType.Value;
		}
				
		public string getEntityTypeId()
		{
			return mEntityType.Value.getId();
		}
		
		public int getAmount()
		{
			return mAmount;
		}
		
		public void add( int amount )
		{
			mAmount += amount;
		}
		
		public void remove( int amount )
		{
			// Throws only when the stored amount is already zero or less; the amount passed in is
			// not compared against it.
			if( mAmount > 0 )
			{
				mAmount -= amount;
			}
			else
			{
				throw new Exception ("Not enough amount to remove: "+mEntityType.Value.getName() );
			}
		}

		public void setAmount( int amount )
		{
			mAmount = amount;
		}

		public EntityAmount clone()
		{
			return new EntityAmount( mEntityType.Value, mAmount );
		}
	}
}
