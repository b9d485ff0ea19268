/*
 * Scatters decorative and resource props, rings of distant backdrops and mineable deposits over a
 * generated terrain, and answers queries about the resulting minables. init must run first: it
 * creates the lists and a hidden "Prop Models" parent, and addModel keeps there one inactive
 * template per ModelVariations, each with its own material copy, from which every placed object is
 * cloned. createProps builds the PropCollisionHelper grid that placed props mark and later
 * resource props and createDeposits test, so it must run before createDeposits. The variation and
 * transition setters retexture only the template materials, and initNavigation later pushes every
 * recorded prop into the navigation graph.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	public class PropModelHelper
	{
		public PropModelHelper()
		{
		}

		/// <summary>
		/// Must be called before anything else: every list used below is created here, and addModel
		/// parents its templates under mModelsObject.
		/// </summary>
		public void init(GameObject parentObject)
		{
			mModels = new List<GameObject>();
			mVariations = new List<ModelVariations>();
			mMinables = new List<Minable>();
			mProps = new List<PropData>();

			mRegularShader = Shader.Find("DawnOfMan/SimpleMetallic");
			mTransitionShader = Shader.Find("DawnOfMan/SimpleMetallicTransition");

			mModelsObject = new GameObject();
			mModelsObject.name = "Prop Models";
			mModelsObject.transform.parent = parentObject.transform;
		}

		/// <summary>
		/// Releases the material copies collected by addModel; no GameObjects are destroyed here.
		/// </summary>
		public void destroy()
        {
			mExtraMaterials.destroy();
		}

		/// <summary>
		/// Meant to run once the navigation graph exists; deactivates the graph nodes under every
		/// prop recorded in mProps.
		/// </summary>
		public void initNavigation()
        {
			addPropCollisions(mProps);
        }

		/// <summary>
		/// mVariations and mModels grow together, so index i in both refers to the same template,
		/// which the variation and transition setters rely on; only variation 0 is cloned, while
		/// the other variations are read later just for their textures.
		/// </summary>
		public GameObject addModel(ModelVariations variations, string name)
		{
			mVariations.Add(variations);

			// Add first model
			GameObject initialVariationObject = variations.Variations[0];

			if(initialVariationObject == null)
            {
				throw new Exception("Variation 0 object " + name + " is not set");
            }

			// The clone stays inactive so the template itself is never drawn; each placed copy
			// calls SetActive(true).
			GameObject newModel = GameObject.Instantiate(initialVariationObject);
			newModel.transform.parent = mModelsObject.transform;
			newModel.SetActive(false);

			mModels.Add(newModel);

			Renderer renderer = newModel.GetComponent<Renderer>();
			if(renderer.sharedMaterial == null)
            {
				throw new Exception("Model " + newModel.name + ", has no material");
			}

			// The material is cloned so that retexturing this template does not change the shared
			// asset or other templates; the copy is kept in mExtraMaterials for destroy.
			Material newMaterial = GameObject.Instantiate(renderer.sharedMaterial);

			renderer.sharedMaterial = newMaterial;

			mExtraMaterials.add(newMaterial);

			return newModel;
		}

		/// <summary>
		/// Puts every template back on the regular shader with albedo, normal and data textures
		/// from the chosen variation; variationIndex must be a valid index into every registered
		/// Variations array.
		/// </summary>
		public void setVariationProperties(int variationIndex)
		{
			for(int i = 0; i < mVariations.Count; ++i)
			{
				ModelVariations variations = mVariations[i];

				Material variationMaterial = variations.Variations[variationIndex].GetComponentInChildren<Renderer>().sharedMaterial;

				Material modelMaterial = mModels[i].GetComponentInChildren<Renderer>().sharedMaterial;
				modelMaterial.shader = mRegularShader;
				modelMaterial.mainTexture = variationMaterial.mainTexture;
				modelMaterial.SetTexture(ShaderId.Normal, variationMaterial.GetTexture(ShaderId.Normal));
				modelMaterial.SetTexture(ShaderId.Data, variationMaterial.GetTexture(ShaderId.Data));
			}
		}

		/// <summary>
		/// Prepares a blend from variationIndex to transitionVariationIndex: each template gets the
		/// transition shader, its base textures from the first variation, the target's textures in
		/// the Transition slots, and a blend value of 0. When both indices are equal nothing is
		/// changed.
		/// </summary>
		public void setInitialTransitionProperties(int variationIndex, int transitionVariationIndex)
		{
			if(mTransitionShader == null)
            {
				throw new Exception("Could not find shader: " + mTransitionShader);
            }

			if(variationIndex == transitionVariationIndex)
            {
				return;
            }

			for (int i = 0; i < mVariations.Count; ++i)
			{
				ModelVariations variations = mVariations[i];

				GameObject[] variationObjects = variations.Variations;
				if(variationObjects != null)
                {
					Material variationMaterial = variationObjects[variationIndex].GetComponentInChildren<Renderer>().sharedMaterial;

					// Only the target index is range-checked here; a target index past the array,
					// or a null target slot, throws with the set's name.
					if (transitionVariationIndex >= variationObjects.Length)
                    {
						throw new Exception("Missing variations on object: " + variations.Name);
					}

					GameObject transitionVariationObject = variationObjects[transitionVariationIndex];

					if(transitionVariationObject == null)
                    {
						throw new Exception("Missing variation for: " + variations.Name);
					}

					Renderer transitionRenderer = transitionVariationObject.GetComponentInChildren<Renderer>();
					Material transitionMaterial = transitionRenderer.sharedMaterial; 

					Material modelMaterial = mModels[i].GetComponentInChildren<Renderer>().sharedMaterial;
					modelMaterial.shader = mTransitionShader;
					modelMaterial.mainTexture = variationMaterial.mainTexture;
					modelMaterial.SetTexture(ShaderId.Normal, variationMaterial.GetTexture(ShaderId.Normal));
					modelMaterial.SetTexture(ShaderId.Data, variationMaterial.GetTexture(ShaderId.Data));
					// Target albedo is read from the Albedo slot, while the base albedo comes
					// through mainTexture.
					modelMaterial.SetTexture(ShaderId.AlbedoTransition, transitionMaterial.GetTexture(ShaderId.Albedo));
					modelMaterial.SetTexture(ShaderId.NormalTransition, transitionMaterial.GetTexture(ShaderId.Normal));
					modelMaterial.SetTexture(ShaderId.DataTransition, transitionMaterial.GetTexture(ShaderId.Data));
					modelMaterial.SetFloat(ShaderId.Transition, 0.0f);
				}
				else
                {
					ErrorManager.visualWarning("No variations on object: " + variations.Name, 120f);
				}
			}
		}

		/// <summary>
		/// Drives the blend prepared by setInitialTransitionProperties; the value is written
		/// unchanged, and 0 matches the state that method leaves.
		/// </summary>
		public void setTransitionProperties(float transition)
		{
			for (int i = 0; i < mVariations.Count; ++i)
			{
				Material modelMaterial = mModels[i].GetComponentInChildren<Renderer>().sharedMaterial;
				modelMaterial.SetFloat(ShaderId.Transition, transition);
			}
		}

		/// <summary>
		/// The collision grid is sized from the terrain's x extent alone, floored, so a width of
		/// 2048.7 gives 2048; each call replaces the grid. Prop sets are placed in array order, so
		/// props from earlier sets can block space for later resource sets.
		/// </summary>
		public void createProps(GameObject terrainObject, TerrainParameters terrainParameters, EnvironmentDefinition environment, RandomGenerator random)
		{
			Vector3 terrainSize = terrainParameters.Main.getTerrainSize();
			mCollisionHelper = new PropCollisionHelper(Mathf.FloorToInt(terrainSize.x));

			PropParameters propParameters = terrainParameters.Props;

			GameObject propsParentObject = new GameObject();
			propsParentObject.transform.parent = terrainObject.transform;
			propsParentObject.name = "Props";

			for (int i = 0; i < propParameters.PropSets.Length; ++i)
			{
				PropSetParameters propSet = propParameters.PropSets[i];
				createPropSet(terrainParameters, environment, propSet, propsParentObject, random);
			}
		}

		/// <summary>
		/// Walks a grid with step Spread, rolls each cell against amount, jitters the point by up
		/// to 35% of the step, raycasts down, and keeps it only if altitude and slope fall strictly
		/// inside the set's ranges.
		/// </summary>
		private void createPropSet(TerrainParameters parameters, EnvironmentDefinition environment, PropSetParameters propSet, GameObject parentObject, RandomGenerator random)
		{
			Vector3 terrainSize = parameters.Main.getTerrainSize();

			float spacing = propSet.Spread;
			float randomSpacing = spacing * 0.35f;

			// Altitude is measured from 10% of terrain height: with height 600, a hit at y 80
			// counts as altitude 20.
			float heightOffset = 0.1f * terrainSize.y;

			bool isResource = propSet.ProducedResources.Length > 0;
			// Resource sets are thinned by the environment's ResourceFactor: Amount 0.4 with
			// factor 0.5 keeps a cell only when the roll is at most 0.2.
			float amount = isResource ? propSet.Amount * environment.ResourceFactor : propSet.Amount;

			// Resource props skip a 256-unit border on all four sides; decorative props may fill
			// it.
			float edgeSpacing = 256;

			GameObject[] propModels = new GameObject[propSet.Models.Length];
			for (int i = 0; i < propSet.Models.Length; ++i)
			{
				propModels[i] = addModel(propSet.Models[i], propSet.Name);
			}

			for (float x = 0; x < terrainSize.x; x += spacing)
			{
				for (float z = 0; z < terrainSize.z; z += spacing)
				{
					// Draw order here (amount roll, then jitter only for survivors, then
					// createProp's own draws) fixes the whole sequence for a seed, so reordering
					// these calls changes every later placement.
					float amountValue = random.range01();
					if (amountValue > amount)
					{
						continue;
					}

					bool isAtEdge = x <= edgeSpacing || x >= terrainSize.x - edgeSpacing || z <= edgeSpacing || z >= terrainSize.z - edgeSpacing;
					if(isResource && isAtEdge)
                    {
						continue;
                    }

					Vector3 rayStart = new Vector3(x, 0, z) + new Vector3(random.range(-randomSpacing, randomSpacing), 0, random.range(-randomSpacing, randomSpacing));
					// Only resource props avoid cells already blocked by earlier props; decorative
					// props may overlap anything.
					if(isResource && mCollisionHelper.isBlocked(rayStart))
					{
						continue;
					}

					RaycastHit hit;
					// Cast from 10000 units up with the default layer mask, so the first collider
					// hit decides the height.
					if (Physics.Raycast(new Ray(rayStart + new Vector3(0, 10000, 0), Constants.Vector3Down), out hit))
					{
						float altitude = (hit.point.y - heightOffset);

						if (altitude <= propSet.AltitudeRange.Min || altitude >= propSet.AltitudeRange.Max)
						{
							continue;
						}

						// Slope is the angle in degrees between the hit normal and up: 0 is flat
						// ground and 90 a vertical face.
						float slopeAngle = Vector3.Angle(hit.normal, Constants.Vector3Up);
						if (slopeAngle > propSet.AngleRange.Min && slopeAngle < propSet.AngleRange.Max)
						{
							createProp(propSet, propModels, parentObject, random, hit.point, hit.normal);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clones a random template of the set at the hit point, scales it uniformly within 1 ±
		/// ScaleVariance, optionally tilts it to the ground normal, then spins it about its own up
		/// axis.
		/// </summary>
		private void createProp(PropSetParameters propSet, GameObject[] models, GameObject parentObject, RandomGenerator random, Vector3 position, Vector3 normal)
		{
			bool isResource = propSet.ProducedResources.Length > 0;

			int prefabIndex = random.range(0, models.Length);
			GameObject prefab = models[prefabIndex];

			GameObject propObject = GameObject.Instantiate(prefab);
			propObject.transform.parent = parentObject.transform;
			propObject.transform.position = position;
			propObject.transform.localScale = Vector3.one * random.range(1 - propSet.ScaleVariance, 1 + propSet.ScaleVariance);
			propObject.SetActive(true);

			if (propSet.UseTerrainOrientation)
			{
				// Orientation on the terrain's normal.
				propObject.transform.up = normal;
			}

			// Orientation on the Y axis
			propObject.transform.rotation *= Quaternion.Euler(0, random.range(0f, 360f), 0);

			// A resource prop's minable takes its position in mMinables as its index and -1 where
			// deposits pass their prototype index, plus the chosen template index.
			Minable minable = null;
			if (isResource)
            {
				// Make it a resource
				minable = new Minable(
					mMinables.Count,
					-1,
					prefabIndex,
					propObject,
					null,
					propSet.ContextAction,
					propSet.ProducedResources,
					propSet.MiningTech,
					MinableFlags.Selection3d | MinableFlags.NavCollision
				);

				mMinables.Add(minable);
			}

			Bounds bounds = propObject.GetComponentInChildren<MeshFilter>().sharedMesh.bounds;
			// Six times the half-extents equals three quarters of the box volume (8·x·y·z), from
			// unscaled mesh bounds; extents 2, 2, 2 give 48, which selects the medium layer.
			float volume = bounds.extents.x * bounds.extents.y * bounds.extents.z * 6;

			int layerIndex = TerrainConstants.SmallPropsLayerIndex;
            if (volume > 150.0f)
            {
				layerIndex = TerrainConstants.LargePropsLayerIndex;
			}
			else if(volume > 25.0f)
            {
				layerIndex = TerrainConstants.MediumPropsLayerIndex;
			}

			propObject.layer = layerIndex;

			// The entry pairs the object with its minable, or null, for initNavigation.
			mProps.Add(new PropData(propObject, minable));

			// Marks the prop's area in the grid so later resource props and deposits skip it.
			setPropCollisionsBlocked(propObject);
		}

		/// <summary>
		/// Places each backdrop layer in a ring round the terrain centre, beyond half the diagonal
		/// of a square whose side is the x size.
		/// </summary>
		public void createBackdrops(GameObject terrainObject, TerrainParameters parameters, RandomGenerator random)
		{
			BackdropParameters backdropsParameters = parameters.Backdrops;

			GameObject backdropParentObject = new GameObject();
			backdropParentObject.transform.parent = terrainObject.transform;
			backdropParentObject.name = "Backdrops";

			Vector3 terrainSize = parameters.Main.getTerrainSize();
			Vector3 terrainCenter = terrainSize * 0.5f;

			float terrainDiagonalLength = terrainSize.x * Mathf.Sqrt(2);
			float terrainDiagonalSemiLength = terrainDiagonalLength * 0.5f;

			if (backdropParentObject != null)
			{
				for (int i = 0; i < backdropsParameters.Layers.Length; ++i)
				{
					BackdropLayerParameters layer = backdropsParameters.Layers[i];

					GameObject[] propModels = new GameObject[layer.Models.Length];
					for (int j = 0; j < layer.Models.Length; ++j)
					{
						propModels[j] = addModel(layer.Models[j], backdropsParameters.Layers[i].Name);
					}

					// A width of 2048 gives a half diagonal of about 1448; with a layer Distance
					// of 500 the base radius is about 1948.
					float layerDistance = terrainDiagonalSemiLength + layer.Distance;
					float layerStartAngle = random.range(0, 2 * Mathf.PI);

					// The layer index is added to Count, so layer 2 with Count 10 places 12
					// objects.
					int count = layer.Count + i;
					for (int j = 0; j < count; ++j)
					{
						// Slots are spaced by 2π/(count-1), so with count n the last slot falls a
						// full turn from the first; each slot is then pushed on by up to π/4.
						float angle = layerStartAngle + (2 * Mathf.PI) * j / (count - 1) + random.range(0, 0.25f * Mathf.PI);
						// The factor 1 - cos(4·angle)/2 runs from 0.5 to 1.5, so the radius gains
						// 10% to 30% of its base, in four waves round the ring.
						float distance = layerDistance + (1 - Mathf.Cos(angle * 4) * 0.5f) * layerDistance * 0.2f;
						float x = distance * Mathf.Cos(angle);
						float z = distance * Mathf.Sin(angle);

						GameObject propModel = propModels[random.range(0, propModels.Length)];
						GameObject propModelObject = GameObject.Instantiate(propModel);
						propModelObject.SetActive(true);
						propModelObject.transform.parent = backdropParentObject.transform;
						// Backdrops sit at y 0, not on the terrain surface.
						propModelObject.transform.position = new Vector3(terrainCenter.x + x, 0, terrainCenter.z + z);
						propModelObject.transform.localScale = random.range(backdropsParameters.ScaleRange.Min, backdropsParameters.ScaleRange.Max) * Vector3.one;
						// Each faces the terrain centre, then turns up to 5 degrees either way.
						propModelObject.transform.forward = -new Vector3(x, 0, z).normalized;
						propModelObject.transform.rotation *= Quaternion.Euler(0, random.range(-5.0f, 5.0f), 0);

						propModelObject.name = "Backdrop" + i + "_" + j;
					}
				}
			}
		}

		/// <summary>
		/// Must run after createProps, which creates mCollisionHelper. Templates for every
		/// prototype are built up front, then a 10-unit grid inside a 256-unit border picks a
		/// random prototype per cell and keeps it by abundance.
		/// </summary>
		public void createDeposits(GameObject terrainObject, TerrainParameters parameters, EnvironmentDefinition environment, RandomGenerator random)
		{
			Vector3 terrainSize = parameters.Main.getTerrainSize();
			// World size of one heightmap cell: 2048 units over a 1025-sample heightmap gives 2.
			float terrainResolution = terrainSize.x / (parameters.getHeightmapSize() - 1);

			DepositParameters depositParameters = parameters.Deposits;

			// Add Deposits
			float terrainSizeX = terrainSize.x;
			int depositCount = depositParameters.Prototypes.Length;
			float terrainHeightOffset = 0.1f * terrainSize.y;

			GameObject depositsParentObject = new GameObject();
			depositsParentObject.transform.parent = terrainObject.transform;
			depositsParentObject.name = "Deposits";

			float edgeSpacing = 256;

			GameObject[][] depositModels = new GameObject[depositParameters.Prototypes.Length][];
			GameObject[][] exhaustedModels = new GameObject[depositParameters.Prototypes.Length][];
			for(int d = 0; d < depositModels.Length; ++d)
			{
				ModelVariations[] depositVariations = depositParameters.Prototypes[d].Models;
				ModelVariations[] depositExhaustedVariations = depositParameters.Prototypes[d].ExhaustedModels;

				depositModels[d] = new GameObject[depositVariations.Length];
				// The exhausted array is sized by Models and indexed in step with it; entries
				// without a matching ExhaustedModels entry stay null.
				exhaustedModels[d] = new GameObject[depositVariations.Length];

				for (int v = 0; v < depositVariations.Length; ++v)
				{
					string depositName = depositParameters.Prototypes[d].Name;

					depositModels[d][v] = addModel(depositVariations[v], depositName);
					if (depositExhaustedVariations != null && v < depositExhaustedVariations.Length)
					{
						exhaustedModels[d][v] = addModel(depositExhaustedVariations[v], depositName + "Exhausted");
					}
				}
			}

			// Both loops are bounded by the x size, so the scanned area is square.
			for (float x = edgeSpacing; x < terrainSizeX - edgeSpacing; x += 10)
			{
				for (float z = edgeSpacing; z < terrainSizeX - edgeSpacing; z += 10)
				{
					// Two draws are taken per cell before any rejection; keeping that order keeps
					// placement stable for a seed.
					int depositIndex = random.range(0, depositCount);
					float depositRandom = random.range01();
					DepositPrototypeParameters depositParameter = depositParameters.Prototypes[depositIndex];
					// A prototype missing from the environment rejects the cell and is not
					// replaced by another, so it lowers overall density.
					if(!environment.hasDeposit(depositParameter.Name) || depositRandom > depositParameter.Abundance * environment.ResourceFactor)
					{
						continue;
					}

					Vector3 rayStart = new Vector3(x, 0, z) + new Vector3(random.range(-3f, 3f), 0, random.range(-3f, 3f));
					// Jittered by up to 3 units, then passed through MathUtil.Quantize with the
					// heightmap cell size.
					rayStart = MathUtil.Quantize(rayStart, terrainResolution);

					RaycastHit hit;
					if (Physics.Raycast(new Ray(rayStart + new Vector3(0, 1000, 0), Constants.Vector3Down), out hit))
					{
						float altitude = (hit.point.y - terrainHeightOffset);

						if(altitude <= depositParameters.MinHeight || altitude >= depositParameters.MaxHeight)
						{
							continue;
						}

						float slopeAngle = Vector3.Angle(hit.normal, Constants.Vector3Up);
						// Deposits only sit on slopes strictly between 35 and 60 degrees.
						if(slopeAngle <= 35 || slopeAngle >= 60)
                        {
							continue;
                        }

						// The variation is drawn before the blocked test, so a blocked cell still
						// consumes this draw.
						int variationIndex = random.range(0, depositModels[depositIndex].Length);

						// Tested only against cells marked by props; deposits do not mark the grid
						// themselves, so they can overlap one another.
						if (mCollisionHelper.isBlocked(hit.point))
						{
							continue;
						}

						GameObject deposit = createDepositDecal(depositParameter, depositModels[depositIndex][variationIndex], hit.point, hit.normal);
						deposit.SetActive(true);
						deposit.transform.parent = depositsParentObject.transform;

						GameObject exhaustedObject = null;
						if ((depositParameter.ExhaustedModels != null) && (depositParameter.ExhaustedModels.Length > 0))
						{
							exhaustedObject = exhaustedModels[depositIndex][variationIndex];
						}

						// Deposits carry their prototype index and the Mine action, and take their
						// position in mMinables as their index, numbered on from the resource
						// props.
						mMinables.Add(new Minable(mMinables.Count, depositIndex, variationIndex, deposit, exhaustedObject, "Mine", depositParameter.ProducedResources, depositParameter.MiningTech, MinableFlags.Selection3d | MinableFlags.Buildable | MinableFlags.Deposit));
					}
				}
			}
		}

		/// <summary>
		/// Seats a deposit on the terrain: four rays along the negated normal, offset left, right,
		/// forward and back by half the half-extents and limited to the terrain layer, give a
		/// centre point and a plane.
		/// </summary>
		private GameObject createDepositDecal(DepositPrototypeParameters protoype, GameObject model, Vector3 position, Vector3 normal)
		{
			GameObject depositInstance = GameObject.Instantiate(model);
			depositInstance.transform.up = normal;
			depositInstance.transform.position = position;
			depositInstance.name = protoype.Name + "Deposit";
			depositInstance.layer = TerrainConstants.SmallPropsLayerIndex;

			Transform t = depositInstance.transform;

			MeshFilter meshFilter = depositInstance.GetComponentInChildren<MeshFilter>();
			if(meshFilter == null)
            {
				throw new Exception("Model " + model.name + ", has no mesh in it");
			}
			// Extents of (4, 1, 6) give offsets of 2 along right and 3 along forward.
			Vector3 halfExtents = meshFilter.sharedMesh.bounds.extents * 0.5f;

			// Rays start 100 units out along the normal and reach 200, so ground up to 100 units
			// below the hit point is found.
			Vector3 startOffset = normal * 100;
			const float distance = 200;

			RaycastHit rightHit;
			bool hitRight = Physics.Raycast(new Ray(position + t.right * halfExtents.x + startOffset, -normal), out rightHit, distance, TerrainConstants.TerrainLayerMask);
			RaycastHit leftHit;
			bool hitLeft = Physics.Raycast(new Ray(position - t.right * halfExtents.x + startOffset, -normal), out leftHit, distance, TerrainConstants.TerrainLayerMask);
			RaycastHit backwardHit;
			bool hitBackward = Physics.Raycast(new Ray(position + t.forward * halfExtents.z + startOffset, -normal), out backwardHit, distance, TerrainConstants.TerrainLayerMask);
			RaycastHit forwardHit;
			bool hitForward = Physics.Raycast(new Ray(position - t.forward * halfExtents.z + startOffset, -normal), out forwardHit, distance, TerrainConstants.TerrainLayerMask);

			if(!hitRight || !hitLeft || !hitBackward || !hitForward)
            {
				// Throws rather than skipping, so one deposit that cannot be seated aborts
				// createDeposits.
				throw new Exception("Could not find floor for decal: " + protoype.Name + ", at: " + position);
            }

			Vector3 centerPoint = (rightHit.point + leftHit.point + backwardHit.point + forwardHit.point) * 0.25f;
			// The cross product of the left-right and back-front chords is perpendicular to both;
			// the object is moved to the average of the four hits.
			Vector3 direction = Vector3.Cross(leftHit.point - rightHit.point, backwardHit.point - forwardHit.point).normalized;

			depositInstance.transform.position = centerPoint;
			depositInstance.transform.up = direction;

			return depositInstance;
		}

		/// <summary>
		/// Returns the nearest active minable the ray hits, by the distance intersectsRay reports,
		/// or null; on equal distances the lower index wins.
		/// </summary>
		public MinableRef minableCast(Ray ray)
        {
			float minDistance = float.MaxValue;
			int minableIndex = -1;
			int minableCount = mMinables.Count;
			for(int i = 0; i < minableCount; ++i)
            {
				Minable minable = mMinables[i];
				if(minable == null)
                {
					continue;
                }

				if(!minable.isActive())
                {
					continue;
                }

				float distance = float.MaxValue;
				if(minable.intersectsRay(ray, out distance))
                {
					if(distance < minDistance)
                    {
						minableIndex = i;
						minDistance = distance;
					}
                }
            }

			if(minableIndex != -1)
            {
				return new MinableRef(minableIndex);
            }

			return null;
        }

		/// <summary>
		/// Returns refs to active minables of the given resource id with amount above 0 strictly
		/// inside the radius; squared distances avoid a square root.
		/// </summary>
		public List<MinableRef> findMinables(Vector3 position, float radius, string resourceId)
		{
			List<MinableRef> minables = new List<MinableRef>();

			int minableCount = mMinables.Count;
			float sqrRadius = radius * radius;

			for (int i = 0; i < minableCount; ++i)
			{
				Minable minable = mMinables[i];
				if (minable == null)
				{
					continue;
				}

				if (minable.getResourceType().getId() != resourceId)
				{
					continue;
				}

				if (minable.getAmount() <= 0)
				{
					continue;
				}

				if (!minable.isActive())
				{
					continue;
				}

				if((minable.getPosition() - position).sqrMagnitude < sqrRadius)
				{
					minables.Add(new MinableRef(i));
				}
			}

			return minables;
		}

		/// <summary>
		/// Indices are positions in mMinables, the same numbers MinableRef is built from.
		/// </summary>
		public Minable getMinable(int index)
        {
			return mMinables[index];
        }

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<Minable> getMinables()
        {
			return mMinables;
        }

		public List<Minable> getModifiedMinables()
        {
			List<Minable> minables = new List<Minable>();

			int minableCount = mMinables.Count;
			for (int i = 0; i < minableCount; ++i)
			{
				Minable minable = mMinables[i];
				if (minable == null)
				{
					continue;
				}

				if (!minable.isModified())
				{
					continue;
				}

				minables.Add(minable);
			}

			return minables;
		}

		/// <summary>
		/// Each incoming minable's getIndex picks the scene minable that initState updates; the
		/// index must be a valid position in mMinables, which only holds when generation rebuilt
		/// the same list.
		/// </summary>
		public void applyMinables(List<Minable> minables)
		{
			int count = minables.Count;
			for(int i = 0; i < count; ++i)
            {
				Minable minable = minables[i];
				int minableIndex = minable.getIndex();

				Minable sceneMinable = mMinables[minableIndex];
				sceneMinable.initState(minable);
			}
		}

		/// <summary>
		/// Props whose object is gone are skipped.
		/// </summary>
		public void addPropCollisions(List<PropData> props)
		{
			int propCount = props.Count;
			for(int i = 0; i < propCount; ++i)
            {
				PropData prop = props[i];
				GameObject propObject = prop.getGameObject();

				if (propObject != null)
				{
					setPropNodesActive(propObject, false);
				}
			}
		}

		/// <summary>
		/// Each child tagged CollisionSphere covers a sphere with radius half its x scale, so a
		/// marker scaled 4 covers radius 2; with no markers, the root mesh's bounds centre and
		/// larger horizontal half-extent are used.
		/// </summary>
		public void setPropNodesActive(GameObject propObject, bool active)
		{
			NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();

			GameObject[] nodeObjects = Util.getObjectsWithTextTag(propObject, "CollisionSphere");

			if (nodeObjects != null && nodeObjects.Length > 0)
			{
				for (int i = 0; i < nodeObjects.Length; ++i)
				{
					navigationGraph.setActive(nodeObjects[i].transform.position, nodeObjects[i].transform.localScale.x * 0.5f, active);
				}
			}
			else
			{
				// Use the mesh bounds as block, only if no spheres are defined
				MeshFilter meshFilter = propObject.GetComponent<MeshFilter>();
				// Requires a MeshFilter on the root object itself.
				Bounds bounds = meshFilter.sharedMesh.bounds;
				navigationGraph.setActive(propObject.transform.position + bounds.center, Mathf.Max(bounds.extents.x, bounds.extents.z), active);
			}
		}

		/// <summary>
		/// Uses the same shapes as setPropNodesActive, written to the placement grid instead of the
		/// navigation graph.
		/// </summary>
		public void setPropCollisionsBlocked(GameObject propObject)
		{
			GameObject[] nodeObjects = Util.getObjectsWithTextTag(propObject, "CollisionSphere");

			if (nodeObjects != null && nodeObjects.Length > 0)
			{
				for (int i = 0; i < nodeObjects.Length; ++i)
				{
					mCollisionHelper.setBlocked(nodeObjects[i].transform.position, nodeObjects[i].transform.localScale.x * 0.5f);
				}
			}
			else
			{
				// Use the mesh bounds as block, only if no spheres are defined
				MeshFilter meshFilter = propObject.GetComponent<MeshFilter>();
				Bounds bounds = meshFilter.sharedMesh.bounds;
				mCollisionHelper.setBlocked(propObject.transform.position + bounds.center, Mathf.Max(bounds.extents.x, bounds.extents.z));
			}
		}

		/// <summary>
		/// A deposit counts as valid only when a navigation node exists at its position and is
		/// active.
		/// </summary>
		public bool validateDeposit(Minable minable)
        {
			NavigationGraph graph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
			NavigationNode node = graph.getNode(minable.getPosition());
			if(node == null || !node.isActive())
            {
				return false;
            }

			return true;
        }

		public List<PropData> getProps()
        {
			return mProps;
        }

		private Shader mRegularShader;
		private Shader mTransitionShader;

		/// <summary>
		/// Material copies made by addModel, released in destroy.
		/// </summary>
		private ObjectList<Material> mExtraMaterials = new ObjectList<Material>();

		/// <summary>
		/// Created by createProps; read by createPropSet, createProp and createDeposits.
		/// </summary>
		private PropCollisionHelper mCollisionHelper;

		private GameObject mModelsObject;

		/// <summary>
		/// Holds resource props and deposits together; a minable's position here is its index.
		/// </summary>
		private List<Minable> mMinables;
		private List<PropData> mProps;

		// referenced Models in the lookup object. They are not the instances of the lookup object. But the instances of the models.
		private List<GameObject> mModels;
		/// <summary>
		/// Parallel to mModels: entry i holds the variations of template i.
		/// </summary>
		private List<ModelVariations> mVariations;
	}
}
