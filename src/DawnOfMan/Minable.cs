using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	/// <summary>
	/// A resource lying on the terrain, a gatherable prop or an ore deposit, holding the amount of
	/// its first produced resource. Emptied, it leaves its exhausted model if it has one (a mine may
	/// still be built there) or disappears; a mine built on it takes it over. Only the index, amount
	/// and state are saved; the rest is rebuilt by generation from the seed.
	/// </summary>
	public class Minable : SelfSerializable
	{
		private class SaveState
		{
			public int Index;
			public int Amount;
			public MinableState State;
		}

		private SaveState mSaveState = new SaveState();
		private int mDepositPrototypeIndex;
		private int mVariantIndex;
		private GameObject mGameObject;
		private GameObject mExhaustedObject;
		private string mContextAction;
		private EntityTypeRef<ResourceType> mResourceType;
		private EntityTypeRef<TechType> mTechType;
		private MinableFlags mFlags;
		private int mOriginalAmount;

		public Minable()
		{
		}

		/// <summary>
		/// producedResources reads as "resource:amount", and only its first entry counts; an empty
		/// miningTech needs no tech.
		/// </summary>
		public Minable(int index, int depositPrototypeIndex, int variantIndex, GameObject gameObject, GameObject exhaustedObject, string contextAction, string producedResources, string miningTech, MinableFlags flags)
		{
			string[] resource = producedResources.Split(' ')[0].Split(':');

			mSaveState.Index = index;
			mSaveState.Amount = int.Parse(resource[1]);
			mSaveState.State = MinableState.Available;
			mDepositPrototypeIndex = depositPrototypeIndex;
			mVariantIndex = variantIndex;
			mGameObject = gameObject;
			mExhaustedObject = exhaustedObject;
			mContextAction = contextAction;
			mResourceType = new EntityTypeRef<ResourceType>(resource[0]);
			mTechType.fromString(miningTech);
			mFlags = flags;
			mOriginalAmount = mSaveState.Amount;
		}

		/// <summary>
		/// Takes over the saved amount and state of the minable with this index.
		/// </summary>
		public void initState(Minable minable)
		{
			mSaveState.Amount = minable.mSaveState.Amount;
			if (minable.mSaveState.State != MinableState.Available)
			{
				exhaustSurface();
			}
			if (minable.mSaveState.State == MinableState.MineBuilt)
			{
				onMineBuilt();
			}
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

		public void decreaseAmount(int amount = 1)
		{
			mSaveState.Amount = Mathf.Max(mSaveState.Amount - amount, 0);
			if (mSaveState.Amount == 0 && mSaveState.State == MinableState.Available)
			{
				// A prop that blocked the paths under it frees them as it goes.
				if (hasAnyFlag(MinableFlags.NavCollision))
				{
					TransientSingleton<TerrainManager>.CurrentInstance.setPropNodesActive(mGameObject, true);
				}
				exhaustSurface();
			}
		}

		private void exhaustSurface()
		{
			mSaveState.State = MinableState.SurfaceExhausted;
			if (mExhaustedObject == null)
			{
				mGameObject.SetActive(false);
				return;
			}

			GameObject exhaustedObject = GameObject.Instantiate(mExhaustedObject);
			exhaustedObject.name = mGameObject.name;
			exhaustedObject.layer = mGameObject.layer;
			exhaustedObject.transform.parent = mGameObject.transform.parent;
			exhaustedObject.transform.position = mGameObject.transform.position;
			exhaustedObject.transform.rotation = mGameObject.transform.rotation;
			exhaustedObject.transform.localScale = mGameObject.transform.localScale;
			exhaustedObject.SetActive(true);
			GameObject.Destroy(mGameObject);
			mGameObject = exhaustedObject;
		}

		/// <summary>
		/// The mine built on the deposit takes over its amount and its place.
		/// </summary>
		public void onMineBuilt()
		{
			mSaveState.State = MinableState.MineBuilt;
			mGameObject.SetActive(false);
		}

		/// <summary>
		/// Whether it is still on the terrain: not yet emptied, or emptied and showing its exhausted
		/// model.
		/// </summary>
		public bool isActive()
		{
			return mSaveState.State == MinableState.Available || (mSaveState.State == MinableState.SurfaceExhausted && mExhaustedObject != null);
		}

		public bool isModified()
		{
			return mSaveState.State != MinableState.Available || mSaveState.Amount != mOriginalAmount;
		}

		public bool isDeposit()
		{
			return hasAnyFlag(MinableFlags.Deposit);
		}

		public bool hasAnyFlag(MinableFlags flags)
		{
			return (mFlags & flags) != 0;
		}

		public int getIndex()
		{
			return mSaveState.Index;
		}

		public int getAmount()
		{
			return mSaveState.Amount;
		}

		public int getOriginalAmount()
		{
			return mOriginalAmount;
		}

		public float getRatio()
		{
			return mSaveState.Amount / (float)mOriginalAmount;
		}

		public ResourceType getResourceType()
		{
			return mResourceType.Value;
		}

		/// <summary>
		/// Null when no tech is needed.
		/// </summary>
		public TechType getTechType()
		{
			return mTechType.Value;
		}

		public string getContextAction()
		{
			return mContextAction;
		}

		public int getDepositPrototypeIndex()
		{
			return mDepositPrototypeIndex;
		}

		public int getVariantIndex()
		{
			return mVariantIndex;
		}

		public GameObject getGameObject()
		{
			return mGameObject;
		}

		public Vector3 getPosition()
		{
			return mGameObject.transform.position;
		}

		public Quaternion getRotation()
		{
			return mGameObject.transform.rotation;
		}

		/// <summary>
		/// Horizontal half size of the model's mesh, scaled.
		/// </summary>
		public float getRadius()
		{
			Bounds bounds = getMeshBounds();
			return Mathf.Max(bounds.extents.x, bounds.extents.z) * mGameObject.transform.localScale.x;
		}

		/// <summary>
		/// Tests the ray against the model's mesh box, oriented and scaled as the model.
		/// </summary>
		public bool intersectsRay(Ray ray, out float distance)
		{
			OrientedVolume volume = new OrientedVolume(mGameObject.transform, new BoundingBox(getMeshBounds()));
			return volume.intersectsRay(ray, out distance);
		}

		private Bounds getMeshBounds()
		{
			return mGameObject.GetComponentInChildren<MeshFilter>().sharedMesh.bounds;
		}
	}
}
