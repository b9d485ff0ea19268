/*
 * Keeps an ordered list of per-type amounts, such as build costs, and compares entity types by
 * reference when scanning it. The type-based add, setAmount and merge update an existing entry
 * instead of adding a second one. The list can be filled from a space-separated "id:amount"
 * string, from a serialized EntityAmount array, or by adding and merging other collections.
 * ToString writes the same space-separated form.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
	public class EntityAmounts : SelfSerializable
	{
		public class State
		{
			public List<EntityAmount> Entries;
		}

		private State mState = new State();

		public EntityAmounts()
		{
			mState.Entries = new List<EntityAmount>();
		}

		public EntityAmounts( string values )
		{
			mState.Entries = new List<EntityAmount>();
			add( values );
		}

		public EntityAmounts( EntityAmount[] amounts )
		{
			// The list copies the array's references, so the EntityAmount objects are shared and
			// later add or remove calls also change them in the caller's array.
			mState.Entries = new List<EntityAmount>( amounts );
		}
		
		public EntityAmounts( ResourceType resourceType )
		{
			mState.Entries = new List<EntityAmount>();
			add( resourceType, 1 );
		}

		public void serialize( Serializer serializer, SerializerState serializerState )
		{
			serializer.serializeBaseTypeArray( serializerState.getPropertyName(), mState.Entries.ToArray(), serializerState.getIndentation() );
		}

		public void deserialize( Deserializer deserializer, DeserializerState deserializerState )
		{
			// Appends to any entries that already exist rather than replacing them.
			EntityAmount[] entityAmounts = (EntityAmount[])BaseTypeUtil.deserializeBaseTypeCollection( deserializerState.getNode(), typeof( EntityAmount[] ) );
			mState.Entries.AddRange( entityAmounts );
		}
		
		public int getEntryCount()
		{
			return mState.Entries.Count;
		}
		
		public EntityAmount getEntry( int i )
		{
			return mState.Entries[i];
		}
		
		public void remove( EntityType entityType, int amount )
		{
			int n = mState.Entries.Count;
			for( int i=0; i<n; ++i )
			{
				EntityAmount entityAmount = mState.Entries[i];
				if( entityAmount.getEntityType() == entityType )
				{
					// Entries already at zero or below are left untouched, and an entry is dropped
					// from the list only when it reaches exactly zero.
					if( entityAmount.getAmount() > 0 )
					{
						entityAmount.remove( amount );						
						if( entityAmount.getAmount() == 0 )
						{
							mState.Entries.RemoveAt( i );
						}
					}
					// Stops at the first matching entry; a type with no entry is ignored.
					break;
				}
			}			
		}

		public void remove( int index )
		{
			mState.Entries.RemoveAt( index );			
		}

		public void remove( EntityAmounts resourceAmounts )
		{
			int n = resourceAmounts.getEntryCount();
			for( int i=0; i<n; ++i )
			{
				EntityAmount resourceAmount = resourceAmounts.getEntry( i );
				remove( resourceAmount.getEntityType(), resourceAmount.getAmount() );
			}
		}

		public void add( EntityAmounts amounts )
		{
			int n = amounts.getEntryCount();
			for( int i=0; i<n; ++i )
			{
				EntityAmount resourceAmount = amounts.getEntry( i );
				// Goes through add(EntityType, int), which creates new EntityAmount objects, so no
				// entries are shared with amounts.
				add( resourceAmount.getEntityType(), resourceAmount.getAmount() );
			}
		}

		public int add( EntityType entityType, int amount )
		{
			int n = mState.Entries.Count;
			for( int i=0; i<n; ++i )
			{
				EntityAmount entityAmount = mState.Entries[i];
				if( entityAmount.getEntityType() == entityType )
				{
					int newVal = entityAmount.getAmount()+amount;
					entityAmount.setAmount( newVal );
					return newVal;
				}
			}
			
			mState.Entries.Add( new EntityAmount( entityType, amount ) );
			return amount;
		}
		
		public void add( string commaSeparatedValues )
		{
			// Tokens are split on single spaces and each must be "id:amount", so "a:3 b:2" adds
			// two entries. An empty string or a doubled space yields a token without a colon and
			// throws. Entries are appended without merging, so "a:1 a:2" gives two entries for a.
			string[] tokens = commaSeparatedValues.Split( ' ' );
			for( int i=0; i<tokens.Length; ++i )
			{
				string[] tokenTokens = tokens[i].Split(':');

				if( tokenTokens.Length < 2 )
				{
					throw new Exception( "Invalid resource amounts string: '"+commaSeparatedValues+"' not enough tokens" );
				}
				int amount;
				if( !int.TryParse(tokenTokens[1], out amount) )
				{
					throw new Exception( "Invalid resource amounts string: '"+commaSeparatedValues+"' token is not an int: "+tokenTokens[1] );
				}
				
				mState.Entries.Add( new EntityAmount( tokenTokens[0], amount ) );
			}
		}

		public EntityAmounts clone()
		{
			EntityAmounts resourceAmounts = new EntityAmounts();
			// Each entry is cloned, so changing the copy leaves this collection unchanged.
			resourceAmounts.mState.Entries = new List<EntityAmount>( mState.Entries.Count );
			for( int i=0; i<mState.Entries.Count; ++i )
			{
				resourceAmounts.mState.Entries.Add( mState.Entries[i].clone() );
			}
			return resourceAmounts;
		}

		public void merge( EntityAmounts extraAmounts )
		{
			int n = extraAmounts.getEntryCount();
			for( int i=0; i<n; ++i )
			{
				bool found = false;
				// Entries taken from extraAmounts are cloned before being added, so this call
				// shares no objects between the two. The inner loop reads the live count, so types
				// appended earlier in the same merge are matched too.
				EntityAmount extraAmount = extraAmounts.mState.Entries[i];
				for( int j=0; j<mState.Entries.Count; ++j )
				{
					EntityAmount resourceAmount = mState.Entries[j];
					if( resourceAmount.getEntityType() == extraAmount.getEntityType() )
					{
						resourceAmount.add( extraAmount.getAmount() );
						found = true;
						break;
					}
				}

				if( !found )
				{
					mState.Entries.Add( extraAmount.clone() );
				}
			}
		}

		/// <summary>
		/// Sums amounts across all types, so 3 of one type and 2 of another give 5.
		/// </summary>
		public int calculateTotalCount()
		{
			int total = 0;
			for( int i=0; i<mState.Entries.Count; ++i )
			{
				total += mState.Entries[i].getAmount();
			}
			return total;
		}
		
		public int getAmount( EntityType entityType )
		{
			int n = mState.Entries.Count;
			for( int i=0; i<n; ++i )
			{
				if( mState.Entries[i].getEntityType() == entityType )
				{
					return mState.Entries[i].getAmount();
				}		
			}
			return 0;
		}
		
		public bool isEmpty()
		{
			return mState.Entries.Count == 0;
		}
		
		public void setAmount( EntityType entityType, int amount )
		{
			int n = mState.Entries.Count;
			for( int i=0; i<n; ++i )
			{
				if( mState.Entries[i].getEntityType() == entityType )
				{
					mState.Entries[i].setAmount( amount );
					return;
				}		
			}
			mState.Entries.Add( new EntityAmount( entityType, amount ) );
		} 
		
		public override string ToString()
		{
			// Joins entries with single spaces, the form add(string) reads, and returns "none"
			// when there are no entries.
			string s = string.Empty;
			for( int i=0; i<mState.Entries.Count-1; ++i )
			{
				s += mState.Entries[i].ToString()+" ";
			}
			if( mState.Entries.Count > 0 )
			{
				s += mState.Entries[mState.Entries.Count-1].ToString();
			}
			if( s.Length == 0 )
			{
				s = "none";
			}
			return s;
		}
		
		public bool hasEntry( EntityType entityType )
		{
			int n = mState.Entries.Count;
			for( int i=0; i<n; ++i )
			{
				if( mState.Entries[i].getEntityType() == entityType )
				{
					return true;
				}
			}
			return false;
		}

		public bool hasAnyWithFlags( EntityFlags flags )
		{
			int n = mState.Entries.Count;
			for( int i=0; i<n; ++i )
			{
				if( mState.Entries[i].getEntityType().hasAnyFlag( flags ) )
				{
					return true;
				}
			}
			return false;
		}

		public bool contains( EntityType entityType )
		{
			int n = mState.Entries.Count;
			for( int i=0; i<n; ++i )
			{
				if( mState.Entries[i].getEntityType() == entityType )
				{
					return true;
				}
			}
			return false;
		}
		
		public bool anyEntities()
		{
			return mState.Entries.Count > 0;
		}

		public int getResourceCount( ResourceAttribute attribute, int attributeValue )
		{
			int count = 0;
			
			int n = mState.Entries.Count;
			for( int i=0; i<n; ++i )
			{
				ResourceType resourceType = mState.Entries[i].getResourceType();
				// Only amounts of resources whose attribute equals attributeValue are summed; with
				// entries of 3 and 2 where only the first matches, the result is 3.
				if( resourceType != null && resourceType.getAttribute( attribute ) == attributeValue )
				{
					count += mState.Entries[i].getAmount();
				}
			}

			return count;
		}
	}
}
