/*
 * Builds and maintains a square grid of Unity terrain chunks, then edits them after generation.
 * init prepares the shaders, the shared material and a parent object; initComponent cuts each
 * chunk's heights, splat weights, detail layers and trees out of the whole-map generated arrays;
 * initTerrainNeighbours then links the finished grid. onGenerationDone snapshots each chunk's tree
 * array, and that snapshot is the baseline for original heights, regrowth and the saved diff of
 * tree instances. Later edits (painting or restoring splat weights, flattening heights, clearing
 * details) read a rectangle that may straddle up to four chunks, change it in one array and write
 * the pieces back per chunk. Tree and detail queries turn world positions into chunk and cell
 * indices and return TreeRef or DetailRef handles that address an instance by chunk and index.
 */
namespace DawnOfMan
{
    using MeldeMex;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Manages the terrain chunks together with their trees and details.
    /// </summary>

    public class TerrainObjectHelper
    {
        /// <summary>
        /// World distance with two uses: the default detail draw distance, and the horizontal range
        /// around the camera within which treeCast and treeIntersection consider trees.
        /// </summary>
        private const float SelectionDistance = 150f;

        /// <summary>
        /// Square of SelectionDistance (150 × 150 = 22500), so range tests can compare against
        /// sqrMagnitude without taking a square root.
        /// </summary>
        private const float SqrSelectionDistance = SelectionDistance * SelectionDistance;

        /// <summary>
        /// Cached shader property id for the blend factor that setTransitionParameters writes.
        /// </summary>
        private static readonly int ShaderIdTransition = Shader.PropertyToID("_Transition");

        /// <summary>
        /// Property ids for _TransitionSplat0, _TransitionSplat1 and so on. The array is static and
        /// filled lazily on the first setTransitionTextures call. Its length is fixed by that
        /// season's texture count and is shared by every instance of this class.
        /// </summary>
        private static int[] ShaderIdTransitionSplats;

        /// <summary>
        /// Property ids for _NormalTransition0, _NormalTransition1 and so on. The array is static
        /// and created on the first setTransitionParameters call, with its length taken from that
        /// call's season.
        /// </summary>
        private static int[] ShaderIdNormalTransitions;

        /// <summary>
        /// Parent object of every chunk GameObject, created in init under the terrain object passed
        /// there.
        /// </summary>
        private GameObject mPatchesObject;

        /// <summary>
        /// Filled only by onGenerationDone and null before that call. getOriginalTreeHeight,
        /// restoreTree, applyModifiedTreeInstances and getModifiedTreeInstances all index it. An
        /// instance index at or past a chunk's snapshot length marks a tree added after generation.
        /// </summary>
        private TreeInstance[,][] mOriginalInstances;    // Faster version to hold tree instances (indexed by Vector2i chunkIndex and int instanceIndex)

        /// <summary>
        /// Each TerrainData created by initComponent is added here. destroy clears their splat
        /// prototypes before destroying the list.
        /// </summary>
        private ObjectList<TerrainData> mExtraTerrainData = new ObjectList<TerrainData>();		// We need to keep references of the modified TerrainData to avoid Unity engine problems

        /// <summary>
        /// Chunk Terrain components indexed [column along X, row along Z], allocated Chunks ×
        /// Chunks in init and filled by initComponent. Several methods read only [0, 0] to reach
        /// the material that all chunks share.
        /// </summary>
        private Terrain[,] mTerrainComponents;

        /// <summary>
        /// Generation parameters given to init. They supply the chunk count, the world chunk size,
        /// the per-chunk resolutions of heights, splat weights and details, and the prototype
        /// gameplay settings.
        /// </summary>
        private TerrainParameters mParameters;

        /// <summary>
        /// Given to every chunk at creation. updateSplatPrototypes later replaces each chunk's set
        /// with one built from a season.
        /// </summary>
        private SplatPrototype[] mSplatPrototypes;

        private TreePrototype[] mTreePrototypes;

        /// <summary>
        /// Its length sets how many detail layers initComponent copies from the generated data into
        /// each chunk.
        /// </summary>
        private DetailPrototype[] mDetailPrototypes;

        /// <summary>
        /// Instantiated in init and assigned as materialTemplate to every chunk, so changing its
        /// shader or properties through any chunk reaches them all. Destroyed in destroy.
        /// </summary>
        private Material mMaterial;

        /// <summary>
        /// Plain terrain shader, put back on the shared material by setSeasonProperties.
        /// </summary>
        private Shader mTerrainShader;

        /// <summary>
        /// Transition shader, put on the shared material by setInitialTransitionProperties while a
        /// season blend runs.
        /// </summary>
        private Shader mTerrainTransitionShader;

        /// <summary>
        /// Applied to each chunk's detailObjectDistance when the chunk is created. init and
        /// setDetailDistance also publish it as a global shader float.
        /// </summary>
        private float mDetailDistance = SelectionDistance;

        /// <summary>
        /// Read only in initComponent, so a value set through setDetailDensity reaches only chunks
        /// created after that call.
        /// </summary>
        private float mDetailDensity = 0.5f;

        #region Public methods

        public TerrainObjectHelper()
        {
        }

        /// <summary>
        /// Must run before initComponent. It allocates the chunk grid, keeps the parameters and
        /// prototypes, looks up both terrain shaders, creates the Patches parent and loads the
        /// material. It throws when the material cannot be loaded, after the grid and parent object
        /// already exist.
        /// </summary>
        public void init(GameObject terrainObject, TerrainParameters parameters, SplatPrototype[] splatPrototypes, TreePrototype[] treePrototypes, DetailPrototype[] detailProtypes)
        {
            int chunks = parameters.Main.Chunks;

            mTerrainShader = Shader.Find("DawnOfMan/Terrain");
            mTerrainTransitionShader = Shader.Find("DawnOfMan/TerrainTransition");

            // Each slot stays null until initComponent fills it.
            mTerrainComponents = new Terrain[chunks, chunks];
            mParameters = parameters;
            mSplatPrototypes = splatPrototypes;
            mTreePrototypes = treePrototypes;
            mDetailPrototypes = detailProtypes;
            mPatchesObject = new GameObject();
            mPatchesObject.name = "Patches";
            mPatchesObject.transform.parent = terrainObject.transform;
            mMaterial = ResourceUtil.instantiate<Material>("Terrain/Ground/MaterialTerrain");

            if (mMaterial == null)
            {
                throw new System.Exception("Could not load terrain material");
            }

            // Publishes the starting detail distance to shaders reading
            // TerrainShaderIds.DetailDistance before any chunk exists.
            Shader.SetGlobalFloat(TerrainShaderIds.DetailDistance, mDetailDistance);
        }

        /// <summary>
        /// Tears down what init and initComponent made. The splat prototype reference on each
        /// created TerrainData is cleared first, then the list holding them is destroyed and the
        /// shared material released.
        /// </summary>
        public void destroy()
        {
            for (int i = mExtraTerrainData.getObjectCount(), j = 0; j < i; j++)
            {
                TerrainData terrainData = mExtraTerrainData.getObject(j);
                terrainData.splatPrototypes = null;
            }
            mExtraTerrainData.destroy();
            Object.Destroy(mMaterial);
        }

        /// <summary>
        /// Returns the chunk at column i and row j with no range check, so both indices must lie in
        /// [0, Chunks).
        /// </summary>
        public Terrain getComponent(int i, int j)
        {
            return mTerrainComponents[i, j];
        }

        /// <summary>
        /// Builds one chunk from whole-map generated data. Heights, splat weights and each detail
        /// layer are sliced out at the chunk's offset, and the TerrainData and Terrain are created
        /// and placed. Only then are trees filtered and added, because getChunkInstances samples
        /// this chunk's freshly set heights. Requires init first and a chunkIndex inside the grid.
        /// </summary>
        public void initComponent(Vector2i chunkIndex, GeneratedTerrain generatedTerrain)
        {
            float[,] heightmap = generatedTerrain.getHeightmap();
            float[,,] alphamap = generatedTerrain.getAlphamap();
            int[][,] details = generatedTerrain.getDetails();

            // These are per-chunk resolutions of each map plus the full-map sizes needed to
            // address the generated arrays.
            int detailChunkSize = mParameters.Details.getChunkSize();
            int heightChunkSize = mParameters.Heightmap.getChunkSize();
            int alphaChunkSize = mParameters.Alphamap.getChunkSize();
            int heightmapSize = mParameters.getHeightmapSize();
            int detailSize = mParameters.getDetailSize();

            Vector3 chunkSize = mParameters.Main.ChunkSize;

            // Extract generated TreeInstances

            TreeInstance[] treeInstances = generatedTerrain.getTreeInstances();

            // Create TerrainData
            TerrainData terrainData = new TerrainData();
            // Detail cells per chunk side; the second argument is Unity's detail resolution per
            // patch.
            terrainData.SetDetailResolution(detailChunkSize, 32);
            terrainData.heightmapResolution = heightChunkSize;
            terrainData.alphamapResolution = alphaChunkSize;
            terrainData.baseMapResolution = alphaChunkSize;
            terrainData.size = mParameters.Main.ChunkSize;
            // All chunks receive the same prototype arrays by reference.
            terrainData.splatPrototypes = mSplatPrototypes;
            terrainData.treePrototypes = mTreePrototypes;
            terrainData.detailPrototypes = mDetailPrototypes;

            terrainData.wavingGrassTint = DetailHelper.GrassColor;

            // Pass the generated data

            terrainData.SetHeights(0, 0, getHeightmapChunk(heightmap, heightmapSize, chunkIndex.x * (heightChunkSize - 1), chunkIndex.y * (heightChunkSize - 1), heightChunkSize));
            // The height slice above starts at chunkIndex × (heightChunkSize − 1) because
            // neighbouring chunks share their edge row and column of samples. With 129 samples per
            // side, chunk 2 covers 256..384 and chunk 3 starts again at 384, so seam heights
            // match. Splat weights and details share no edge, so their slices start at chunkIndex
            // × chunk size; with 128 per side, chunk 2 covers 256..383.
            terrainData.SetAlphamaps(0, 0, getAlphamapChunk(alphamap, chunkIndex.x * alphaChunkSize, chunkIndex.y * alphaChunkSize, alphaChunkSize));
            // One detail layer is copied per detail prototype, so details must hold at least that
            // many layers.
            for (int i = 0; i < mDetailPrototypes.Length; i++)
            {
                terrainData.SetDetailLayer(0, 0, i, getDetailChunk(details[i], detailSize, chunkIndex.x * detailChunkSize, chunkIndex.y * detailChunkSize, detailChunkSize));
            }

            // Create GameObject and Terrain Component
            GameObject terrainGameObject = Terrain.CreateTerrainGameObject(terrainData);
            terrainGameObject.transform.SetParent(mPatchesObject.transform);
            // Chunk column x is laid out along world X and row y along world Z. The height offset
            // stays 0, so normalized heights map straight to world Y.
            terrainGameObject.transform.position = new Vector3(chunkSize.x * chunkIndex.x, 0, chunkSize.z * chunkIndex.y);
            terrainGameObject.name = "Patch (" + chunkIndex.x + ", " + chunkIndex.y + ")";
            terrainGameObject.layer = LayerMask.NameToLayer("Terrain"); // Don't understand why CreateTerrainGameObject don't do this

            Terrain terrainComponent = terrainGameObject.GetComponent<Terrain>();
            mTerrainComponents[chunkIndex.x, chunkIndex.y] = terrainComponent;

            terrainComponent.basemapDistance = 2000;

            terrainComponent.castShadows = false;
            terrainComponent.basemapDistance = 4000;
            terrainComponent.detailObjectDistance = mDetailDistance;
            terrainComponent.detailObjectDensity = mDetailDensity;
            terrainComponent.heightmapPixelError = 2;
            // The Custom material type is what makes Unity use materialTemplate, and every chunk
            // gets the same mMaterial here.
            terrainComponent.materialType = Terrain.MaterialType.Custom;
            terrainComponent.materialTemplate = mMaterial;
            terrainComponent.collectDetailPatches = false;

            // Trees come from the whole-map list. Only those inside this chunk's slice are kept,
            // re-expressed in chunk-local normalized coordinates, with heights sampled from this
            // chunk.
            List<TreeInstance> chunkInstances = getChunkInstances(terrainComponent, treeInstances, mParameters, chunkIndex.x, chunkIndex.y);
            for (int i = chunkInstances.Count, j = 0; j < i; j++)
            {
                terrainComponent.AddTreeInstance(chunkInstances[j]);
            }

            mExtraTerrainData.add(terrainData);
        }

        /// <summary>
        /// Obs.: Must be called after all initComponent calls are made
        /// </summary>

        public void initTerrainNeighbours()
        {
            // Every grid slot must be filled, since each chunk is passed to SetNeighbors; chunks
            // on the map border get null for missing sides. Despite the local names, the second
            // argument is the j + 1 chunk (toward +Z) and the fourth is j − 1. That matches
            // Unity's left, top, right, bottom order, because row j grows along world Z.
            int chunkSize = mParameters.Main.Chunks;
            for (int i = 0; i < chunkSize; i++)
            {
                for (int j = 0; j < chunkSize; j++)
                {
                    Terrain left = i > 0 ? mTerrainComponents[i - 1, j] : null;
                    Terrain right = i < chunkSize - 1 ? mTerrainComponents[i + 1, j] : null;
                    Terrain top = j > 0 ? mTerrainComponents[i, j - 1] : null;
                    Terrain bottom = j < chunkSize - 1 ? mTerrainComponents[i, j + 1] : null;
                    mTerrainComponents[i, j].SetNeighbors(left, bottom, right, top);
                }
            }
        }

        /// <summary>
        /// Cuts a chunkSize × chunkSize square out of a whole-map array indexed [x, z]. It
        /// transposes the square into the [z, x] layout SetHeights takes: chunk[row j, column i] =
        /// heightmap[x + i, y + j]. The caller must keep x + chunkSize and y + chunkSize inside the
        /// source.
        /// </summary>
        public float[,] getHeightmapChunk(float[,] heightmap, int heightmapSize, int x, int y, int chunkSize)
        {
            float[,] chunk = new float[chunkSize, chunkSize];
            for (int i = 0; i < chunkSize; i++)
            {
                for (int j = 0; j < chunkSize; j++)
                {
                    chunk[j, i] = heightmap[i + x, j + y];
                }
            }
            return chunk;
        }

        /// <summary>
        /// Same transpose for splat weights, copying every layer k: chunk[row i, column j, k] =
        /// alphamap[x + j, y + i, k]. The layer count comes from the source's third dimension.
        /// </summary>
        public float[,,] getAlphamapChunk(float[,,] alphamap, int x, int y, int chunkSize)
        {
            int length = alphamap.GetLength(2);
            float[,,] chunk = new float[chunkSize, chunkSize, length];
            for (int i = 0; i < chunkSize; i++)
            {
                for (int j = 0; j < chunkSize; j++)
                {
                    for (int k = 0; k < length; k++)
                    {
                        chunk[i, j, k] = alphamap[j + x, i + y, k];
                    }
                }
            }
            return chunk;
        }

        /// <summary>
        /// Same transpose for one detail layer, giving the [z, x] grid that SetDetailLayer takes.
        /// </summary>
        public int[,] getDetailChunk(int[,] details, int detailSize, int x, int y, int chunkSize)
        {
            int[,] chunk = new int[chunkSize, chunkSize];
            for (int i = 0; i < chunkSize; i++)
            {
                for (int j = 0; j < chunkSize; j++)
                {
                    chunk[j, i] = details[i + x, j + y];
                }
            }
            return chunk;
        }

        /// <summary>
        /// Tree positions arrive normalized to the whole map, so with Chunks = 4 each chunk owns a
        /// 0.25-wide slice. Chunk i keeps positions with i × 0.25 ≤ x &lt; (i + 1) × 0.25, and
        /// likewise for z with j. The half-open test puts a tree on a shared border into exactly
        /// one chunk. Kept trees are rescaled to 0..1 within the chunk, and their y becomes the
        /// sampled ground height divided by the full terrain height.
        /// </summary>
        public List<TreeInstance> getChunkInstances(Terrain terrain, TreeInstance[] treeInstances, TerrainParameters terrainParameters, int i, int j)
        {
            float chunkSize = 1.0f / terrainParameters.Main.Chunks;
            // The starting capacity is only a guess of a third of all trees; the list grows as
            // needed.
            List<TreeInstance> chunkInstances = new List<TreeInstance>(treeInstances.Length / 3);
            Vector3 terrainSize = terrainParameters.Main.getTerrainSize();
            for (int k = treeInstances.Length, l = 0; l < k; l++)
            {
                float x = i * chunkSize;
                float y = j * chunkSize;
                Vector3 position = treeInstances[l].position;
                if (position.x >= x && position.x < x + chunkSize && position.z >= y && position.z < y + chunkSize)
                {
                    TreeInstance instance = treeInstances[l];

                    // Example: slice width 0.25, chunk i = 2, tree x 0.6 gives local x (0.6 − 0.5)
                    // / 0.25 = 0.4.
                    Vector3 localPosition = (instance.position - new Vector3(x, 0, y)) / chunkSize;
                    // World position of the tree inside this chunk, used only to sample the ground
                    // height there.
                    Vector3 realPosition = terrain.transform.position + Vector3.Scale(localPosition, terrain.terrainData.size);
                    // TreeInstance is a struct, so this changes only the local copy, not the
                    // caller's array.
                    instance.position = new Vector3(localPosition.x, terrain.SampleHeight(realPosition) / terrainSize.y, localPosition.z);

                    chunkInstances.Add(instance);
                }
            }
            return chunkInstances;
        }

        /// <summary>
        /// Must run once all chunks hold their generated trees. It stores each chunk's tree array
        /// in mOriginalInstances. That snapshot lets getModifiedTreeInstances save only changes and
        /// restoreTree recover original sizes.
        /// </summary>
        public void onGenerationDone()
        {
            // The grid size is taken from the component array, so init and every initComponent
            // call must have run.
            int chunks = mTerrainComponents.GetLength(0);
            mOriginalInstances = new TreeInstance[chunks, chunks][];

            // Cache the original instances

            for (int i = 0; i < chunks; i++)
            {
                for (int j = 0; j < chunks; j++)
                {
                    mOriginalInstances[i, j] = mTerrainComponents[i, j].terrainData.treeInstances;
                }
            }
        }

        /// <summary>
        /// Starts a season blend. It switches the shared material to the transition shader, loads
        /// the target season's albedos into the transition slots, and sets the blend to its start
        /// value 0.
        /// </summary>
        public void setInitialTransitionProperties(VisualSetup previousSeason, VisualSetup season)
        {
            setShader(mTerrainTransitionShader);

            setTransitionTextures(season);
            setTransitionParameters(previousSeason, season, 0);
        }

        /// <summary>
        /// Ends a blend by putting the plain terrain shader back on the shared material.
        /// </summary>
        public void setSeasonProperties(VisualSetup season)
        {
            Material terrainMaterial = mTerrainComponents[0, 0].materialTemplate;

            terrainMaterial.shader = mTerrainShader;
        }

        /// <summary>
        /// Every chunk shares one material, so changing it through chunk [0, 0] changes the whole
        /// terrain.
        /// </summary>
        private void setShader(Shader shader)
        {
            Material terrainMaterial = mTerrainComponents[0, 0].materialTemplate;

            terrainMaterial.shader = shader;
        }

        /// <summary>
        /// The blend value rises and falls across one transition: _Transition gets t below 0.5 and
        /// 1 − t from 0.5 on. So t = 0.3 gives 0.3, t = 0.8 gives 0.2, and the peak is 0.5 at t =
        /// 0.5.
        /// </summary>
        public void setTransitionParameters(VisualSetup previousSeason, VisualSetup season, float transition)
        {
            Material terrainMaterial = mTerrainComponents[0, 0].materialTemplate;

            terrainMaterial.SetFloat(ShaderIdTransition, transition < 0.5f ? transition : 1.0f - transition);

            // The normal blend is the same tent doubled, reaching 1 at t = 0.5: t = 0.3 gives 0.6
            // and t = 0.8 gives 0.4.
            float normalMapAlpha = transition < 0.5f ? transition * 2.0f : (1.0f - transition) * 2.0f;

            // Ids are created on the first call only, sized by that season's texture count, so
            // later seasons must have at least that many textures.
            if (ShaderIdNormalTransitions == null)
            {
                ShaderIdNormalTransitions = new int[season.Textures.Length];
                for (int i = 0; i < ShaderIdNormalTransitions.Length; i++)
                {
                    ShaderIdNormalTransitions[i] = Shader.PropertyToID("_NormalTransition" + i.ToString());
                }
            }

            for (int i = 0; i < ShaderIdNormalTransitions.Length; i++)
            {
                // A texture slot blends its normal map only when the two seasons use different
                // normal maps; otherwise its weight stays 0.
                terrainMaterial.SetFloat(ShaderIdNormalTransitions[i], season.Textures[i].Normal != previousSeason.Textures[i].Normal ? normalMapAlpha : 0);
            }
        }

        /// <summary>
        /// Always builds exactly seven prototypes from the first seven season textures, so
        /// season.Textures needs at least seven entries.
        /// </summary>
        public SplatPrototype[] createSplatPrototypes(VisualSetup season)
        {
            SplatPrototype[] splatPrototypes = new SplatPrototype[7];
            for (int i = 0; i < splatPrototypes.Length; i++)
            {
                splatPrototypes[i] = createSplatPrototype(season.Textures[i]);
            }
            return splatPrototypes;
        }

        /// <summary>
        /// Builds one new prototype array and assigns it to every chunk's TerrainData, so all
        /// chunks then share that array.
        /// </summary>
        public void updateSplatPrototypes(VisualSetup season)
        {
            SplatPrototype[] splatPrototypes = createSplatPrototypes(season);

            int chunks = mTerrainComponents.GetLength(0);

            // Set splat prototypes
            for (int i = 0; i < chunks; i++)
            {
                for (int j = 0; j < chunks; j++)
                {
                    mTerrainComponents[i, j].terrainData.splatPrototypes = splatPrototypes;
                }
            }
        }

        /// <summary>
        /// Puts each season texture's albedo into the matching _TransitionSplat slot of the shared
        /// material. Ids are created on first use, as in setTransitionParameters.
        /// </summary>
        public void setTransitionTextures(VisualSetup season)
        {
            if (ShaderIdTransitionSplats == null)
            {
                ShaderIdTransitionSplats = new int[season.Textures.Length];
                for (int i = 0; i < ShaderIdTransitionSplats.Length; i++)
                {
                    ShaderIdTransitionSplats[i] = Shader.PropertyToID("_TransitionSplat" + i.ToString());
                }
            }

            Material terrainMaterial = mTerrainComponents[0, 0].materialTemplate;
            for (int i = 0; i < ShaderIdTransitionSplats.Length; i++)
            {
                terrainMaterial.SetTexture(ShaderIdTransitionSplats[i], season.Textures[i].Albedo);
            }
        }

        /// <summary>
        /// Maps one season texture onto a splat prototype with square tiling of Tiling × Tiling.
        /// </summary>
        private SplatPrototype createSplatPrototype(TextureParameters parameters)
        {
            return new SplatPrototype()
            {
                texture = parameters.Albedo,
                normalMap = parameters.Normal,
                metallic = parameters.Metallic,
                tileSize = new Vector2(parameters.Tiling, parameters.Tiling)
            };
        }

        // Not truly circular due to squashing
        public void addCircularFoundations(Vector3 position, float radius, float squash, TerrainTexture terrainTexture)
        {
            // Paints terrainTexture into an ellipse of the given radius around position. squash
            // scales the world-Z distance, and a 2-unit band outside the radius fades from full
            // strength to 0. A random ±1 jitter makes the edge ragged. The affected square of
            // splat weights is read across chunk borders, changed in one array and written back
            // through setAlphas.
            int alphamapSize = mParameters.getAlphamapSize();
            // World width of one splat cell across the whole map.
            float alphaCellSize = mParameters.Main.getTerrainSize().x / alphamapSize;
            float altCellCenter = alphaCellSize * 0.5f;
            Vector2 position2 = new Vector2(position.x, position.z);

            // Half-width of the square in cells: the radius plus the 2-unit fade, rounded up, plus
            // one spare cell. With radius 5 and 2-unit cells, ceil(7 / 2) + 1 = 5, so the square
            // is 11 × 11 cells.
            int cellRadius = Mathf.CeilToInt((radius + 2) / alphaCellSize) + 1;
            int diameter = cellRadius * 2 + 1;
            Vector2i centralCell = positionToAlphamapCell(position);
            // Lower-left cell of the square; a cell's local index is its offset from here.
            Vector2i originCell = centralCell - new Vector2i(cellRadius, cellRadius);

            // Indexed [row along Z, column along X, layer]; the seven layers match
            // createSplatPrototypes.
            float[,,] alphas = new float[diameter, diameter, 7];
            getAlphas(originCell, alphas);

            RandomGenerator random = Singleton<RandomGenerator>.Instance;

            for (int i = -cellRadius; i <= cellRadius; i++)
            {
                for (int j = -cellRadius; j <= cellRadius; j++)
                {
                    Vector2i cell = centralCell + new Vector2i(i, j);
                    // World X/Z centre of this cell. The Vector3 becomes a Vector2 by dropping its
                    // zero Z.
                    Vector2 position2b = new Vector3(cell.x * alphaCellSize + altCellCenter, cell.y * alphaCellSize + altCellCenter);
                    Vector2 distanceVector = position2 - position2b;
                    // Scaling the Z component turns the circle into an ellipse; squash 2 halves
                    // the reach along Z.
                    distanceVector.y *= squash;

                    // Positive inside the radius and negative outside; the jitter shifts each
                    // cell's edge by up to one unit.
                    float distanceDifference = radius - distanceVector.magnitude + random.range(-1.0f, 1.0f);
                    if (distanceDifference > -2)
                    {
                        // Full strength inside, then linear over the 2-unit band: a difference of
                        // −1 gives (2 − 1) / 2 = 0.5, and −2 gives 0.
                        float intensity = distanceDifference > 0 ? 1.0f : (2.0f + distanceDifference) / 2.0f;
                        if (intensity > 0)
                        {
                            int x = i + cellRadius;
                            int y = j + cellRadius;
                            // Weights only ever rise, so texture already painted there is never
                            // weakened and overlapping foundations keep the strongest value.
                            float currentAmount = alphas[y, x, (int)terrainTexture];
                            if (intensity > currentAmount)
                            {
                                // Row is passed before column, matching the [row, column] order of
                                // alphas.
                                addExtraTextureAmount(alphas, y, x, terrainTexture, intensity - currentAmount);
                            }
                        }
                    }
                }
            }

            setAlphas(originCell, alphas);
        }

        /// <summary>
        /// Adds extraAmount to one layer of a cell and takes the same total from the other layers
        /// in index order. Each is drained until one can cover the rest, so a cell whose weights
        /// summed to 1 still does. Example: layers 0–2 at 0.5, 0.3, 0.2, target layer 2, extra 0.6.
        /// Layer 2 becomes 0.8, layer 0 drops to 0 leaving 0.1 to take, and layer 1 drops to 0.2. x
        /// and y here are the first and second indices of alphas.
        /// </summary>
        private void addExtraTextureAmount(float[,,] alphas, int x, int y, TerrainTexture terrainTexture, float extraAmount)
        {
            int terrainTextureIndex = (int)terrainTexture;
            alphas[x, y, terrainTextureIndex] += extraAmount;

            for (int i = 0; i < 7; i++)
            {
                if (i != terrainTextureIndex)
                {
                    float alpha = alphas[x, y, i];
                    if (alpha >= extraAmount)
                    {
                        alphas[x, y, i] = alpha - extraAmount;
                        break;
                    }
                    else
                    {
                        alphas[x, y, i] = 0.0f;
                        extraAmount -= alpha;
                    }
                }
            }
        }

        // Not truly circular due to squashing
        public void removeCircularFoundations(Vector3 position, float radius, float squash, GeneratedTerrain generatedTerrain)
        {
            // Undoes a foundation by copying the generated splat weights back into each cell whose
            // centre lies within radius + 2 of position, measured with the squashed distance.
            // Cells further out keep whatever the terrain currently holds. It uses the same square
            // and ellipse as addCircularFoundations, without jitter. It needs the GeneratedTerrain
            // whose alphamap the chunks were built from.
            int alphamapSize = this.mParameters.getAlphamapSize();
            float alphaCellSize = this.mParameters.Main.getTerrainSize().x / alphamapSize;
            float altCellCenter = alphaCellSize * 0.5f;
            Vector2 position2 = new Vector2(position.x, position.z);

            int cellRadius = Mathf.CeilToInt((radius + 2) / alphaCellSize) + 1;
            int diameter = cellRadius * 2 + 1;
            Vector2i centralCell = positionToAlphamapCell(position);
            Vector2i originCell = centralCell - new Vector2i(cellRadius, cellRadius);

            // Whole-map weights indexed [x, z, layer], unlike the local [row, column, layer]
            // array.
            float[,,] alphamap = generatedTerrain.getAlphamap();
            float[,,] alphas = new float[diameter, diameter, 7];
            getAlphas(originCell, alphas);

            for (int i = -cellRadius; i <= cellRadius; i++)
            {
                for (int j = -cellRadius; j <= cellRadius; j++)
                {
                    Vector2i cell = centralCell + new Vector2i(i, j);
                    Vector2 position2b = new Vector3(cell.x * alphaCellSize + altCellCenter, cell.y * alphaCellSize + altCellCenter);
                    Vector2 distanceVector = position2 - position2b;
                    distanceVector.y *= squash;
                    float distanceDifference = radius - distanceVector.magnitude;
                    if (distanceDifference > -2)
                    {
                        int x = i + cellRadius;
                        int y = j + cellRadius;

                        for (int k = 0; k < 7; k++)
                        {
                            // Reading at originCell + (x, y) with x first and writing at [y, x]
                            // transposes the values back into the local layout.
                            alphas[y, x, k] = alphamap[originCell.x + x, originCell.y + y, k];
                        }
                    }
                }
            }

            setAlphas(originCell, alphas);
        }

        /// <summary>
        /// Writes a local [row, column, layer] block, whose origin is a global splat cell, into the
        /// chunks it covers. The block may cross at most one chunk border per axis. It is split
        /// into the part in the start chunk plus right, down and down-right overflow pieces, each
        /// written with SetAlphamaps at its offset inside its chunk.
        /// </summary>
        private void setAlphas(Vector2i origin, float[,,] alphas)
        {
            int alphaChunkSize = this.mParameters.Alphamap.getChunkSize();
            // Area width is the column count and height the row count.
            Vector2i areaSize = new Vector2i(alphas.GetLength(1), alphas.GetLength(0));
            int length = alphas.GetLength(2);

            // Chunk holding the first cell, and chunk holding the cell just past the block.
            Vector2i alphaStart = origin / alphaChunkSize;
            Vector2i alphaEnd = (origin + areaSize) / alphaChunkSize;
            // Example with 128-cell chunks: origin x 120 and width 11 give start 0, end 131 / 128
            // = 1 and remainder 120. That leaves 8 columns in chunk 0 and an overflow of 3 columns
            // in chunk 1.
            Vector2i remainder = new Vector2i(origin.x % alphaChunkSize, origin.y % alphaChunkSize);
            Vector2i size = new Vector2i(Mathf.Min(areaSize.x, alphaChunkSize - remainder.x), Mathf.Min(areaSize.y, alphaChunkSize - remainder.y));
            Vector2i overflow = areaSize - size;

            // Splat chunks share no edge column, so the two columns on either side of a vertical
            // chunk border are set to their average; in the example above, local columns 7 and 8
            // both get the mean. This changes the block before it is split.
            if (alphaEnd.x > alphaStart.x && size.x < areaSize.x)
            {
                for (int j = 0; j < areaSize.y; j++)
                {
                    for (int k = 0; k < length; k++)
                    {
                        float blendValue = (alphas[j, size.x, k] + alphas[j, size.x - 1, k]) * 0.5f;
                        alphas[j, size.x, k] = blendValue;
                        alphas[j, size.x - 1, k] = blendValue;
                    }
                }
            }
            // Same averaging for the two rows around a horizontal border.
            if (alphaEnd.y > alphaStart.y && size.y < areaSize.y)
            {
                for (int j = 0; j < areaSize.x; j++)
                {
                    for (int k = 0; k < length; k++)
                    {
                        float blendValue = (alphas[size.y, j, k] + alphas[size.y - 1, j, k]) * 0.5f;
                        alphas[size.y, j, k] = blendValue;
                        alphas[size.y - 1, j, k] = blendValue;
                    }
                }
            }

            // Set first section: Current finder

            float[,,] sectionAlphas = new float[size.y, size.x, length];
            copyAlphas(alphas, sectionAlphas, Constants.Vector2iZero, Constants.Vector2iZero, size);
            // SetAlphamaps takes the X offset then the Z offset inside the chunk; the first piece
            // starts at the remainder.
            mTerrainComponents[alphaStart.x, alphaStart.y].terrainData.SetAlphamaps(remainder.x, remainder.y, sectionAlphas);

            // Set second section: Right finder

            if (alphaEnd.x > alphaStart.x)
            {
                // Columns past the border go to the next chunk along X, starting at its column 0,
                // over the same rows as the first piece.
                float[,,] sectionAlphasRight = new float[size.y, overflow.x, length];
                copyAlphas(alphas, sectionAlphasRight, new Vector2i(size.x, 0), Constants.Vector2iZero, new Vector2i(overflow.x, size.y));
                mTerrainComponents[alphaEnd.x, alphaStart.y].terrainData.SetAlphamaps(0, remainder.y % alphaChunkSize, sectionAlphasRight);
            }

            // Set third section: Down finder

            if (alphaEnd.y > alphaStart.y)
            {
                // Rows past the border go to the next chunk along Z, starting at its row 0, over
                // the first piece's columns.
                float[,,] sectionAlphasDown = new float[overflow.y, size.x, length];
                copyAlphas(alphas, sectionAlphasDown, new Vector2i(0, size.y), Constants.Vector2iZero, new Vector2i(size.x, overflow.y));
                mTerrainComponents[alphaStart.x, alphaEnd.y].terrainData.SetAlphamaps(remainder.x % alphaChunkSize, 0, sectionAlphasDown);
            }

            // Set fourth section: Down-right finder

            if (alphaEnd.x > alphaStart.x && alphaEnd.y > alphaStart.y)
            {
                // When both borders are crossed, the remaining corner goes to the diagonal chunk
                // at offset (0, 0).
                float[,,] sectionAlphasDownRight = new float[overflow.y, overflow.x, length];
                copyAlphas(alphas, sectionAlphasDownRight, size, Constants.Vector2iZero, overflow);
                mTerrainComponents[alphaEnd.x, alphaEnd.y].terrainData.SetAlphamaps(0, 0, sectionAlphasDownRight);
            }
        }

        /// <summary>
        /// Mirror of setAlphas without the averaging. It reads the same up-to-four pieces from
        /// their chunks with GetAlphamaps and assembles them into alphas, whose dimensions set the
        /// area.
        /// </summary>
        private void getAlphas(Vector2i origin, float[,,] alphas)
        {
            int alphaChunkSize = this.mParameters.Alphamap.getChunkSize();
            Vector2i areaSize = new Vector2i(alphas.GetLength(1), alphas.GetLength(0));

            Vector2i alphaStart = origin / alphaChunkSize;
            Vector2i alphaEnd = (origin + areaSize) / alphaChunkSize;
            Vector2i remainder = new Vector2i(origin.x % alphaChunkSize, origin.y % alphaChunkSize);
            Vector2i size = new Vector2i(Mathf.Min(areaSize.x, alphaChunkSize - remainder.x), Mathf.Min(areaSize.y, alphaChunkSize - remainder.y));
            Vector2i overflow = areaSize - size;

            // Section 1: Start
            float[,,] sectionAlphas = mTerrainComponents[alphaStart.x, alphaStart.y].terrainData.GetAlphamaps(remainder.x, remainder.y, size.x, size.y);
            // GetAlphamaps returns [rows, columns, layers] for the requested width and height,
            // which is already the local layout.
            copyAlphas(sectionAlphas, alphas, Constants.Vector2iZero, Constants.Vector2iZero, size);

            // Section 2: Right

            if (alphaEnd.x > alphaStart.x)
            {
                float[,,] sectionAlphasRight = mTerrainComponents[alphaEnd.x, alphaStart.y].terrainData.GetAlphamaps(0, remainder.y, overflow.x, size.y);
                copyAlphas(sectionAlphasRight, alphas, Constants.Vector2iZero, new Vector2i(size.x, 0), new Vector2i(overflow.x, size.y));
            }

            // Section 3: Down

            if (alphaEnd.y > alphaStart.y)
            {
                float[,,] sectionAlphasDown = mTerrainComponents[alphaStart.x, alphaEnd.y].terrainData.GetAlphamaps(remainder.x, 0, size.x, overflow.y);
                copyAlphas(sectionAlphasDown, alphas, Constants.Vector2iZero, new Vector2i(0, size.y), new Vector2i(size.x, overflow.y));
            }

            // Section 4: Down-right

            if (alphaEnd.x > alphaStart.x && alphaEnd.y > alphaStart.y)
            {
                float[,,] sectionAlphasDownRight = mTerrainComponents[alphaEnd.x, alphaEnd.y].terrainData.GetAlphamaps(0, 0, overflow.x, overflow.y);
                copyAlphas(sectionAlphasDownRight, alphas, Constants.Vector2iZero, size, overflow);
            }
        }

        /// <summary>
        /// Copies a copySize.x-wide, copySize.y-tall block of every layer between two [row, column,
        /// layer] arrays. In offsets and size, x is the column and y the row. The layer count comes
        /// from origin, so destination needs at least as many layers.
        /// </summary>
        private void copyAlphas(float[,,] origin, float[,,] destination, Vector2i originOffset, Vector2i destinationOffset, Vector2i copySize)
        {
            int length = origin.GetLength(2);
            for (int i = 0; i < copySize.x; i++)
            {
                for (int j = 0; j < copySize.y; j++)
                {
                    for (int k = 0; k < length; k++)
                    {
                        destination[destinationOffset.y + j, destinationOffset.x + i, k] = origin[originOffset.y + j, originOffset.x + i, k];
                    }
                }
            }
        }

        /// <summary>
        /// Global splat cell under a world position: floor(alphamapSize × position / terrain
        /// width), clamped into the map. Example: 1024 cells over 2048 units maps x = 1000.7 to
        /// floor(500.35) = 500. World Z gives the second component.
        /// </summary>
        private Vector2i positionToAlphamapCell(Vector3 position)
        {
            int alphamapSize = this.mParameters.getAlphamapSize();
            float p = this.mParameters.Main.getTerrainSize().x;
            return new Vector2i(Mathf.Clamp(Mathf.FloorToInt((float)alphamapSize * position.x / p), 0, alphamapSize - 1), Mathf.Clamp(Mathf.FloorToInt((float)alphamapSize * position.z / p), 0, alphamapSize - 1));
        }

        /// <summary>
        /// Levels the terrain under bounds to one height. Samples whose grid point falls inside
        /// bounds are set to the ground height under the centre, or to the bottom of bounds if no
        /// terrain is hit. The rest of the read area is written back unchanged.
        /// </summary>
        public void flatten(Bounds bounds)
        {
            // World spacing between height samples.
            float cellSize = this.mParameters.getHeightCellSize();

            // Expand the bounds to include height data of cells right next to the flattened cells

            int xOrigin = Mathf.FloorToInt((bounds.center.x - bounds.extents.x) / cellSize) - 0;
            int yOrigin = Mathf.FloorToInt((bounds.center.z - bounds.extents.z) / cellSize) - 0;
            // The area covers the bounds' extent in samples, rounded up, plus two. Example: centre
            // x 100, extents 5, spacing 2 give xOrigin floor(95 / 2) = 47 and width ceil(10 / 2) +
            // 2 = 7, so samples 47..53 at x 94..106.
            int width = Mathf.CeilToInt(bounds.extents.x * 2 / cellSize) + 2 * 1;
            int depth = Mathf.CeilToInt(bounds.extents.z * 2 / cellSize) + 2 * 1;

            // Indexed [row along Z, column along X], the layout GetHeights and SetHeights use.
            float[,] heights = new float[depth, width];
            getHeights(new Vector2i(xOrigin, yOrigin), heights);

            // Heights are stored normalized by the chunk height, so the fallback is the bottom of
            // bounds divided by ChunkSize.y.
            float targetHeight = (bounds.center.y - bounds.extents.y) / this.mParameters.Main.ChunkSize.y;

            RaycastHit raycastHit;
            // The probe starts 10 units above the centre and reaches 20 units down, so terrain
            // more than 10 units below the centre is not hit and the fallback stays.
            Ray raycastRay = new Ray(bounds.center + Constants.Vector3Up * 10, Constants.Vector3Down);
            if (Physics.Raycast(raycastRay, out raycastHit, 20, TerrainConstants.TerrainLayerMask))
            {
                targetHeight = raycastHit.point.y / this.mParameters.Main.ChunkSize.y;
            }

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < depth; j++)
                {
                    // The test point's y is set to the bounds centre, so only X and Z decide which
                    // samples get flattened.
                    if (bounds.Contains(new Vector3((xOrigin + i) * cellSize, 0, (yOrigin + j) * cellSize) { y = bounds.center.y }))
                    {
                        heights[j, i] = targetHeight;
                    }
                }
            }

            setHeights(new Vector2i(xOrigin, yOrigin), heights);
        }

        /// <summary>
        /// Reads a [row, column] block of heights starting at a global sample index, split over up
        /// to four chunks as in getAlphas. The chunk stride is the chunk resolution − 1 samples
        /// because neighbours share an edge sample. The start piece stops before that shared
        /// sample, which is then read from the next chunk.
        /// </summary>
        private void getHeights(Vector2i origin, float[,] heights)
        {
            int heightChunkSize = this.mParameters.Heightmap.getChunkSize() - 1;
            Vector2i areaSize = new Vector2i(heights.GetLength(1), heights.GetLength(0));

            Vector2i heightStartChunk = origin / heightChunkSize;
            Vector2i heightEndChunk = (origin + areaSize) / heightChunkSize;
            Vector2i remainder = new Vector2i(origin.x % heightChunkSize, origin.y % heightChunkSize);
            Vector2i size = new Vector2i(Mathf.Min(areaSize.x, heightChunkSize - remainder.x), Mathf.Min(areaSize.y, heightChunkSize - remainder.y));
            Vector2i overflow = areaSize - size;

            // Section 1: Start
            float[,] sectionHeights = mTerrainComponents[heightStartChunk.x, heightStartChunk.y].terrainData.GetHeights(remainder.x, remainder.y, size.x, size.y);
            copyHeights(sectionHeights, heights, Constants.Vector2iZero, Constants.Vector2iZero, size);

            // Section 2: Right

            if (heightEndChunk.x > heightStartChunk.x)
            {
                float[,] sectionHeightsRight = mTerrainComponents[heightEndChunk.x, heightStartChunk.y].terrainData.GetHeights(0, remainder.y, overflow.x, size.y);
                copyHeights(sectionHeightsRight, heights, Constants.Vector2iZero, new Vector2i(size.x, 0), new Vector2i(overflow.x, size.y));
            }

            // Section 3: Down

            if (heightEndChunk.y > heightStartChunk.y)
            {
                float[,] sectionHeightsDown = mTerrainComponents[heightStartChunk.x, heightEndChunk.y].terrainData.GetHeights(remainder.x, 0, size.x, overflow.y);
                copyHeights(sectionHeightsDown, heights, Constants.Vector2iZero, new Vector2i(0, size.y), new Vector2i(size.x, overflow.y));
            }

            // Section 4: Down-right

            if (heightEndChunk.x > heightStartChunk.x && heightEndChunk.y > heightStartChunk.y)
            {
                float[,] sectionHeightsDownRight = mTerrainComponents[heightEndChunk.x, heightEndChunk.y].terrainData.GetHeights(0, 0, overflow.x, overflow.y);
                copyHeights(sectionHeightsDownRight, heights, Constants.Vector2iZero, size, overflow);
            }
        }

        /// <summary>
        /// Writes a [row, column] height block back over up to four chunks. Because neighbouring
        /// chunks share edge samples, the start piece takes one extra column or row when the block
        /// crosses a border, so the shared sample is written into both chunks. Example with stride
        /// 128: origin x 125 and width 7 give size 3 and overflow 4. Chunk 0 gets columns 125..128
        /// and chunk 1 columns 0..3, with local column 3 landing on the border in both.
        /// </summary>
        private void setHeights(Vector2i origin, float[,] heights)
        {
            // Stride derived from the full heightmap: with 513 samples and 4 chunks, (513 − 1) / 4
            // = 128.
            int heightChunkSize = (this.mParameters.getHeightmapSize() - 1) / this.mParameters.Main.Chunks;
            Vector2i areaSize = new Vector2i(heights.GetLength(1), heights.GetLength(0));

            Vector2i heightStartChunk = origin / heightChunkSize;
            Vector2i heightEndChunk = (origin + areaSize) / heightChunkSize;
            Vector2i remainder = new Vector2i(origin.x % heightChunkSize, origin.y % heightChunkSize);
            Vector2i size = new Vector2i(Mathf.Min(areaSize.x, heightChunkSize - remainder.x), Mathf.Min(areaSize.y, heightChunkSize - remainder.y));
            Vector2i overflow = areaSize - size;
            Vector2i sizeIncludingAverage = size;
            // The extra column is added only when something actually lies past the border.
            if (heightEndChunk.x > heightStartChunk.x && overflow.x > 0) sizeIncludingAverage.x++;

            if (heightEndChunk.y > heightStartChunk.y && overflow.y > 0) sizeIncludingAverage.y++;

            // Set first section: Current finder

            float[,] sectionHeights = new float[sizeIncludingAverage.y, sizeIncludingAverage.x];
            copyHeights(heights, sectionHeights, Constants.Vector2iZero, Constants.Vector2iZero, sizeIncludingAverage);
            mTerrainComponents[heightStartChunk.x, heightStartChunk.y].terrainData.SetHeights(remainder.x, remainder.y, sectionHeights);

            // Set second section: Right finder

            if (heightEndChunk.x > heightStartChunk.x)
            {
                float[,] sectionHeightsRight = new float[sizeIncludingAverage.y, overflow.x];
                // The right piece also uses the extra row, so the shared row reaches this chunk
                // too.
                copyHeights(heights, sectionHeightsRight, new Vector2i(size.x, 0), Constants.Vector2iZero, new Vector2i(overflow.x, sizeIncludingAverage.y));
                mTerrainComponents[heightEndChunk.x, heightStartChunk.y].terrainData.SetHeights(0, remainder.y % heightChunkSize, sectionHeightsRight);
            }

            // Set third section: Down finder

            if (heightEndChunk.y > heightStartChunk.y)
            {
                float[,] sectionHeightsDown = new float[overflow.y, sizeIncludingAverage.x];
                // The down piece likewise includes the extra column.
                copyHeights(heights, sectionHeightsDown, new Vector2i(0, size.y), Constants.Vector2iZero, new Vector2i(sizeIncludingAverage.x, overflow.y));
                mTerrainComponents[heightStartChunk.x, heightEndChunk.y].terrainData.SetHeights(remainder.x % heightChunkSize, 0, sectionHeightsDown);
            }

            // Set fourth section: Down-right finder

            if (heightEndChunk.x > heightStartChunk.x && heightEndChunk.y > heightStartChunk.y)
            {
                // The corner piece needs no extra sample, since its first row and column are
                // already the shared ones.
                float[,] sectionHeightsDownRight = new float[overflow.y, overflow.x];
                copyHeights(heights, sectionHeightsDownRight, size, Constants.Vector2iZero, overflow);
                mTerrainComponents[heightEndChunk.x, heightEndChunk.y].terrainData.SetHeights(0, 0, sectionHeightsDownRight);
            }
        }

        /// <summary>
        /// Copies a copySize.x-wide, copySize.y-tall block between [row, column] height arrays,
        /// with x as the column and y as the row.
        /// </summary>
        private void copyHeights(float[,] origin, float[,] destination, Vector2i originOffset, Vector2i destinationOffset, Vector2i copySize)
        {
            for (int i = 0; i < copySize.x; i++)
            {
                for (int j = 0; j < copySize.y; j++)
                {
                    destination[destinationOffset.y + j, destinationOffset.x + i] = origin[originOffset.y + j, originOffset.x + i];
                }
            }
        }

        /// <summary>
        /// Picks a resource-producing detail under a ray. The ray must hit the terrain within 200
        /// units. For each detail layer in index order that produces resources, the hit cell is
        /// checked first, then its 3 × 3 neighbourhood. The first occupied cell is returned, so
        /// lower layer indices win. Returns null when there are no layers, no hit or no occupied
        /// cell.
        /// </summary>
        public DetailRef detailCast(Ray ray)
        {
            int layers = this.mParameters.Details.DetailPrototypes.Length;

            if (layers > 0)
            {
                RaycastHit raycastHit;
                if (Physics.Raycast(ray, out raycastHit, 200, TerrainConstants.TerrainLayerMask))
                {
                    Vector2i chunkIndex;
                    Vector2i cellIndex = positionToDetailCell(raycastHit.point, out chunkIndex);

                    for (int j = 0; j < layers; j++)
                    {
                        if (this.mParameters.Details.DetailPrototypes[j].ProducedResources.Length > 0)
                        {
                            DetailRef detailRef = getCellDetailRef(chunkIndex, cellIndex, j);
                            if (detailRef != null) return detailRef;

                            // Try again for a bit into the 8 nearby cells

                            for (int i = -1; i <= 1; i++)
                            {
                                for (int k = -1; k <= 1; k++)
                                {
                                    Vector2i chunkIndex2 = chunkIndex;
                                    Vector2i cellIndex2 = cellIndex;
                                    // Neighbours that fall outside the map return false and are
                                    // skipped. Working on copies keeps the original indices intact
                                    // for the next offset.
                                    if (offsetDetailCoords(ref chunkIndex2, ref cellIndex2, new Vector2i(i, k)))
                                    {
                                        detailRef = getCellDetailRef(chunkIndex2, cellIndex2, j);
                                        if (detailRef != null) return detailRef;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a handle for a cell holding detail on layerIndex, placed on the ground at the
        /// cell's centre. Returns null when the cell is empty or the downward ray misses.
        /// </summary>
        private DetailRef getCellDetailRef(Vector2i chunk, Vector2i cell, int layerIndex)
        {
            if (getDetailAmount(chunk, cell, layerIndex) > 0)
            {
                Vector3 terrainSize = this.mParameters.Main.getTerrainSize();
                float chunkSize = terrainSize.x / this.mParameters.Main.Chunks;
                float cellSize = terrainSize.x / this.mParameters.getDetailSize();

                Vector3 position;
                // Centre of the cell in world units. With a 2048-unit map, 1024 detail cells and 8
                // chunks, cells are 2 wide and chunks 256, so chunk x 1, cell x 3 gives 6 + 1 +
                // 256 = 263.
                position.x = cellSize * cell.x + cellSize * 0.5f + chunk.x * chunkSize;
                position.y = 0;
                position.z = cellSize * cell.y + cellSize * 0.5f + chunk.y * chunkSize;

                RaycastHit raycastHit;
                // The ray starts 250 above y 0 and runs 500 down to find the ground height at that
                // point.
                Ray raycastRay = new Ray(position + Constants.Vector3Up * 250, Constants.Vector3Down);
                if (Physics.Raycast(raycastRay, out raycastHit, 500, TerrainConstants.TerrainLayerMask))
                {
                    return new DetailRef(layerIndex, raycastHit.point, chunk, cell);
                }
            }

            return null;
        }

        /// <summary>
        /// Collects occupied cells of the same layer around a known detail, excluding its own cell,
        /// ordered nearest first by distance to that detail's position. The search spans
        /// round(radius / cell size) + 1 cells each way. Radius 5 with 2-unit cells gives
        /// round(2.5) + 1 = 3, since Mathf.RoundToInt rounds halves to even.
        /// </summary>
        public List<DetailRef> findSameNearbyDetails(DetailRef detailRef, float radius)
        {
            List<DetailRef> sortedRefs = new List<DetailRef>();

            Vector2i chunkIndex = detailRef.getChunkIndex();
            Vector2i cellIndex = detailRef.getCellIndex();
            float cellSize = this.mParameters.Main.getTerrainSize().x / this.mParameters.getDetailSize();
            int circularMargin = Mathf.RoundToInt(radius / cellSize) + 1;
            int layerIndex = detailRef.getLayerIndex();

            for (int i = -circularMargin; i <= circularMargin; i++)
            {
                for (int j = -circularMargin; j <= circularMargin; j++)
                {
                    Vector2i chunkIndex2 = chunkIndex;
                    Vector2i cellIndex2 = cellIndex;

                    // Offsets whose magnitude() reaches the margin are dropped.
                    float distance = new Vector2i(i, j).magnitude();

                    if (distance < circularMargin && offsetDetailCoords(ref chunkIndex2, ref cellIndex2, new Vector2i(i, j)))
                    {
                        if (cellIndex2 != detailRef.getCellIndex() || chunkIndex2 != detailRef.getChunkIndex())
                        {
                            DetailRef ref2 = getCellDetailRef(chunkIndex2, cellIndex2, layerIndex);
                            if (ref2 != null)
                            {
                                // Insertion into the sorted list: the new handle goes before the
                                // first one that is farther away, or at the end, so equal
                                // distances keep discovery order.
                                float distance2 = (ref2.getPosition() - detailRef.getPosition()).magnitude;
                                bool insertedRef2 = false;
                                for (int k = 0; k < sortedRefs.Count; k++)
                                {
                                    float distance3 = (sortedRefs[k].getPosition() - detailRef.getPosition()).magnitude;
                                    if (distance2 < distance3)
                                    {
                                        sortedRefs.Insert(k, ref2);
                                        insertedRef2 = true;
                                        break;
                                    }
                                }
                                if (!insertedRef2)
                                {
                                    sortedRefs.Add(ref2);
                                }
                            }
                        }
                    }
                }
            }

            return sortedRefs;
        }

        /// <summary>
        /// Searches around an arbitrary position by wrapping it in a temporary handle whose
        /// position is the query point. Returns null rather than an empty list when nothing is
        /// found.
        /// </summary>
        public List<DetailRef> findDetails(Vector3 position, float radius, int layerIndex)
        {
            Vector2i chunkIndex;
            Vector2i cellIndex = positionToDetailCell(position, out chunkIndex);

            DetailRef detailRef = new DetailRef(layerIndex, position, chunkIndex, cellIndex);
            List<DetailRef> sortedRefs = findSameNearbyDetails(detailRef, radius);
            if (sortedRefs != null && sortedRefs.Count > 0)
            {
                return sortedRefs;
            }

            return null;
        }

        /// <summary>
        /// Returns the world position of the closest same-layer detail within radius, or
        /// Vector3.zero when none is found.
        /// </summary>
        public Vector3 findNearestDetail(Vector3 position, float radius, int layerIndex)
        {
            List<DetailRef> detailRef = findDetails(position, radius, layerIndex);
            float minDistance = float.MaxValue;
            Vector3 finalPosition = Vector3.zero;
            if (detailRef == null)
            {
                return finalPosition;
            }
            for (int i = 0; i < detailRef.Count; i++)
            {
                // Squared distances are enough to pick the minimum.
                float currentDistance = (detailRef[i].getPosition() - position).sqrMagnitude;
                if (currentDistance < minDistance)
                {
                    minDistance = currentDistance;
                    finalPosition = detailRef[i].getPosition();
                }
            }
            return finalPosition;
        }

        /// <summary>
        /// Density value of one detail cell, read as a 1 × 1 block.
        /// </summary>
        private int getDetailAmount(Vector2i chunkIndex, Vector2i cellIndex, int layerIndex)
        {
            int[,] detailArea = mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.GetDetailLayer(cellIndex.x, cellIndex.y, 1, 1, layerIndex);
            return detailArea[0, 0];
        }

        /// <summary>
        /// Moves a chunk-local detail cell by offset, carrying into the neighbouring chunk when it
        /// leaves [0, chunkSize). Only one carry per axis happens, so offsets must stay within one
        /// chunk width. Example with 128 cells per chunk: cell x 1 moved by −3 becomes −2, so the
        /// chunk steps down and the cell becomes 126. Returns whether the chunk is still on the
        /// grid; the ref arguments change either way.
        /// </summary>
        private bool offsetDetailCoords(ref Vector2i chunkIndex, ref Vector2i cellIndex, Vector2i offset)
        {
            int detailSize = this.mParameters.getDetailSize();
            int chunks = this.mParameters.Main.Chunks;
            int chunkSize = detailSize / chunks;

            cellIndex = cellIndex + offset;
            if (cellIndex.x < 0)
            {
                chunkIndex.x--;
                cellIndex.x = cellIndex.x + chunkSize;
            }
            if (cellIndex.y < 0)
            {
                chunkIndex.y--;
                cellIndex.y = cellIndex.y + chunkSize;
            }

            if (cellIndex.x >= chunkSize)
            {
                chunkIndex.x++;
                cellIndex.x = cellIndex.x - chunkSize;
            }
            if (cellIndex.y >= chunkSize)
            {
                chunkIndex.y++;
                cellIndex.y = cellIndex.y - chunkSize;
            }

            return chunkIndex.x >= 0 && chunkIndex.y >= 0 && chunkIndex.x < chunks && chunkIndex.y < chunks;
        }

        /// <summary>
        /// Splits a world position into the chunk (out) and the chunk-local detail cell. Example:
        /// 1024 cells over 8 chunks gives 128 per chunk, so global cell x 300 lands in chunk 2 at
        /// local cell 44. The global index is clamped into the map first, so positions off the map
        /// snap to the border.
        /// </summary>
        private Vector2i positionToDetailCell(Vector3 position, out Vector2i chunkIndex)
        {
            int detailSize = this.mParameters.getDetailSize();
            float mapSize = this.mParameters.Main.getTerrainSize().x;
            int chunks = this.mParameters.Main.Chunks;
            int chunkSize = detailSize / chunks;

            int x = Mathf.Clamp((int)((float)detailSize * position.x / mapSize), 0, detailSize - 1);
            int y = Mathf.Clamp((int)((float)detailSize * position.z / mapSize), 0, detailSize - 1);
            Vector2i globalIndex = new Vector2i(x, y);

            chunkIndex = globalIndex / chunkSize;
            Vector2i localIndex = globalIndex - chunkIndex * chunkSize;

            return localIndex;
        }

        /// <summary>
        /// Chunk under a world position, truncated and clamped into the grid.
        /// </summary>
        private Vector2i positionToChunkIndex(Vector3 position)
        {
            float chunkSize = this.mParameters.Main.ChunkSize.x;
            int chunks = this.mParameters.Main.Chunks;
            return new Vector2i(Mathf.Clamp((int)(position.x / chunkSize), 0, chunks - 1), Mathf.Clamp((int)(position.z / chunkSize), 0, chunks - 1));
        }

        /// <summary>
        /// Serializes each resource-producing detail layer of each chunk as one byte array, tagged
        /// with its chunk index and layer index. Layers whose prototypes produce nothing are not
        /// included.
        /// </summary>
        public List<SerializableLayer> getDetailLayers(TerrainParameters parameters)
        {
            int layerCount = parameters.Details.DetailPrototypes.Length;
            int detailSize = parameters.getDetailSize();
            List<SerializableLayer> layers = new List<SerializableLayer>();
            for (int i = mTerrainComponents.GetLength(0), j = 0; j < i; j++)
            {
                for (int k = 0; k < i; k++)
                {
                    for (int l = 0; l < layerCount; l++)
                    {
                        if (parameters.Details.DetailPrototypes[l].ProducedResources.Length > 0)
                        {
                            byte[] byteLayer = detailLayerToData(parameters, mTerrainComponents[j, k].terrainData.GetDetailLayer(0, 0, detailSize, detailSize, l));
                            layers.Add(new SerializableLayer(byteLayer, new Vector2i(j, k), l));
                        }
                    }
                }
            }
            return layers;
        }

        /// <summary>
        /// Flattens a [row, column] layer into bytes at data[column × size + row];
        /// dataToDetailLayer reverses exactly this order. The byte cast keeps only the low 8 bits,
        /// so densities above 255 do not survive.
        /// </summary>
        private byte[] detailLayerToData(TerrainParameters parameters, int[,] layer)
        {
            int detailSize = parameters.getDetailSize();
            byte[] arr = new byte[detailSize * detailSize];
            for (int i = 0; i < detailSize; i++)
            {
                for (int j = 0; j < detailSize; j++)
                {
                    arr[j * detailSize + i] = (byte)layer[i, j];
                }
            }
            return arr;
        }

        /// <summary>
        /// Inverse of detailLayerToData, rebuilding the [row, column] grid from the same index
        /// formula.
        /// </summary>
        private int[,] dataToDetailLayer(byte[] data)
        {
            int detailSize = this.mParameters.getDetailSize();
            int[,] arr = new int[detailSize, detailSize];
            for (int i = 0; i < detailSize; i++)
            {
                for (int j = 0; j < detailSize; j++)
                {
                    arr[i, j] = data[j * detailSize + i];
                }
            }
            return arr;
        }

        /// <summary>
        /// Writes each saved layer over its chunk from cell (0, 0), replacing that chunk's current
        /// layer.
        /// </summary>
        public void applyDetailLayers(TerrainParameters parameters, List<SerializableLayer> layers)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                SerializableLayer serializableLayer = layers[i];
                Vector2i chunkIndex = serializableLayer.getChunkIndex();
                mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.SetDetailLayer(0, 0, serializableLayer.getIndex(), dataToDetailLayer(serializableLayer.getData()));
            }
        }

        /// <summary>
        /// Writes one density value into the cell a handle points at, as a 1 × 1 block.
        /// </summary>
        public void setDetail(DetailRef detailRef, int value)
        {
            int[,] data = new int[1, 1];
            data[0, 0] = value;
            mTerrainComponents[detailRef.getChunkIndex().x, detailRef.getChunkIndex().y].terrainData.SetDetailLayer(detailRef.getCellIndex().x, detailRef.getCellIndex().y, detailRef.getLayerIndex(), data);
        }

        /// <summary>
        /// Reads the density of the cell a handle points at.
        /// </summary>
        public int getDetail(DetailRef detailRef)
        {
            int[,] layer = mTerrainComponents[detailRef.getChunkIndex().x, detailRef.getChunkIndex().y].terrainData.GetDetailLayer(detailRef.getCellIndex().x, detailRef.getCellIndex().y, 1, 1, detailRef.getLayerIndex());
            return layer[0, 0];
        }

        /// <summary>
        /// Clears every detail layer in cells whose centres lie strictly within radius of position,
        /// measured horizontally. For each layer the square is read, zeroed where needed and
        /// written back through getDetails and setDetails, so cells outside the circle keep their
        /// values.
        /// </summary>
        public void removeDetails(Vector3 position, float radius)
        {
            // Circular fade

            float alphaCellSize = this.mParameters.Main.ChunkSize.x / this.mParameters.Details.getChunkSize();
            float halfAlphaCellSize = alphaCellSize * 0.5f;
            Vector2 position2 = new Vector2(position.x, position.z);

            // Half-width of the square in cells: radius plus 2 units, rounded up. Radius 5 with
            // 2-unit cells gives ceil(3.5) = 4 and a 9 × 9 square.
            int cellRadius = Mathf.CeilToInt((radius + 2) / alphaCellSize);
            int diameter = cellRadius * 2 + 1;
            Vector2i centralCell = positionToAlphamapCell(position);
            Vector2i originCell = centralCell - new Vector2i(cellRadius, cellRadius);

            for (int layer = 0; layer < mParameters.Details.DetailPrototypes.Length; layer++)
            {
                int[,] data = new int[diameter, diameter];
                getDetails(originCell, layer, data);

                for (int i = -cellRadius; i <= cellRadius; ++i)
                {
                    for (int j = -cellRadius; j <= cellRadius; ++j)
                    {
                        Vector2i cell = centralCell + new Vector2i(i, j);
                        Vector2 position2b = new Vector3(cell.x * alphaCellSize + halfAlphaCellSize, cell.y * alphaCellSize + halfAlphaCellSize);
                        float distanceDifference = radius - (position2 - position2b).magnitude;
                        if (distanceDifference > 0)
                        {
                            // Row is the Z offset and column the X offset, matching the [row,
                            // column] layout of data.
                            data[j + cellRadius, i + cellRadius] = 0;
                        }
                    }
                }

                setDetails(originCell, layer, data);
            }
        }

        /// <summary>
        /// Detail counterpart of setAlphas, without seam averaging. The start and end chunk indices
        /// are clamped into the grid, so a square reaching past the map edge still addresses
        /// existing chunks.
        /// </summary>
        private void setDetails(Vector2i origin, int layer, int[,] details)
        {
            int chunkCount = this.mParameters.Main.Chunks;
            int chunkSize = this.mParameters.Details.getChunkSize();
            Vector2i areaSize = new Vector2i(details.GetLength(1), details.GetLength(0));

            Vector2i start = origin / chunkSize;
            Vector2i end = (origin + areaSize) / chunkSize;

            start.x = Mathf.Max(start.x, 0);
            start.y = Mathf.Max(start.y, 0);
            end.x = Mathf.Min(end.x, chunkCount - 1);
            end.y = Mathf.Min(end.y, chunkCount - 1);

            Vector2i remainder = new Vector2i(origin.x % chunkSize, origin.y % chunkSize);
            Vector2i size = new Vector2i(Mathf.Min(areaSize.x, chunkSize - remainder.x), Mathf.Min(areaSize.y, chunkSize - remainder.y));
            Vector2i overflow = areaSize - size;

            // Set first section: Current finder

            int[,] sectionDetails = new int[size.y, size.x];
            copyDetails(details, sectionDetails, Constants.Vector2iZero, Constants.Vector2iZero, size);
            mTerrainComponents[start.x, start.y].terrainData.SetDetailLayer(remainder.x, remainder.y, layer, sectionDetails);

            // Set second section: Right finder

            if (end.x > start.x)
            {
                int[,] sectionDetailsRight = new int[size.y, overflow.x];
                copyDetails(details, sectionDetailsRight, new Vector2i(size.x, 0), Constants.Vector2iZero, new Vector2i(overflow.x, size.y));
                mTerrainComponents[end.x, start.y].terrainData.SetDetailLayer(0, remainder.y % chunkSize, layer, sectionDetailsRight);
            }

            // Set third section: Down finder

            if (end.y > start.y)
            {
                int[,] sectionDetailsDown = new int[overflow.y, size.x];
                copyDetails(details, sectionDetailsDown, new Vector2i(0, size.y), Constants.Vector2iZero, new Vector2i(size.x, overflow.y));
                mTerrainComponents[start.x, end.y].terrainData.SetDetailLayer(remainder.x % chunkSize, 0, layer, sectionDetailsDown);
            }

            // Set fourth section: Down-right finder

            if (end.x > start.x && end.y > start.y)
            {
                int[,] sectionDetailsDownRight = new int[overflow.y, overflow.x];
                copyDetails(details, sectionDetailsDownRight, size, Constants.Vector2iZero, overflow);
                mTerrainComponents[end.x, end.y].terrainData.SetDetailLayer(0, 0, layer, sectionDetailsDownRight);
            }
        }

        /// <summary>
        /// Reads a detail square over up to four chunks with the same split and clamping as
        /// setDetails.
        /// </summary>
        private void getDetails(Vector2i origin, int layer, int[,] details)
        {
            int chunkCount = this.mParameters.Main.Chunks;
            int chunkSize = this.mParameters.Details.getChunkSize();
            Vector2i areaSize = new Vector2i(details.GetLength(1), details.GetLength(0));

            Vector2i start = origin / chunkSize;
            Vector2i end = (origin + areaSize) / chunkSize;

            start.x = Mathf.Max(start.x, 0);
            start.y = Mathf.Max(start.y, 0);
            end.x = Mathf.Min(end.x, chunkCount - 1);
            end.y = Mathf.Min(end.y, chunkCount - 1);

            Vector2i remainder = new Vector2i(origin.x % chunkSize, origin.y % chunkSize);
            Vector2i size = new Vector2i(Mathf.Min(areaSize.x, chunkSize - remainder.x), Mathf.Min(areaSize.y, chunkSize - remainder.y));
            Vector2i overflow = areaSize - size;

            // Section 1: Start
            int[,] sectionDetails = mTerrainComponents[start.x, start.y].terrainData.GetDetailLayer(remainder.x, remainder.y, size.x, size.y, layer);
            copyDetails(sectionDetails, details, Constants.Vector2iZero, Constants.Vector2iZero, size);

            // Section 2: Right

            if (end.x > start.x)
            {
                int[,] sectionDetailsRight = mTerrainComponents[end.x, start.y].terrainData.GetDetailLayer(0, remainder.y, overflow.x, size.y, layer);
                copyDetails(sectionDetailsRight, details, Constants.Vector2iZero, new Vector2i(size.x, 0), new Vector2i(overflow.x, size.y));
            }

            // Section 3: Down

            if (end.y > start.y)
            {
                int[,] sectionDetailsDown = mTerrainComponents[start.x, end.y].terrainData.GetDetailLayer(remainder.x, 0, size.x, overflow.y, layer);
                copyDetails(sectionDetailsDown, details, Constants.Vector2iZero, new Vector2i(0, size.y), new Vector2i(size.x, overflow.y));
            }

            // Section 4: Down-right

            if (end.x > start.x && end.y > start.y)
            {
                int[,] sectionDetailsDownRight = mTerrainComponents[end.x, end.y].terrainData.GetDetailLayer(0, 0, overflow.x, overflow.y, layer);
                copyDetails(sectionDetailsDownRight, details, Constants.Vector2iZero, size, overflow);
            }
        }

        /// <summary>
        /// Copies a copySize.x-wide, copySize.y-tall block between [row, column] detail arrays.
        /// </summary>
        private void copyDetails(int[,] origin, int[,] destination, Vector2i originOffset, Vector2i destinationOffset, Vector2i copySize)
        {
            for (int i = 0; i < copySize.x; i++)
            {
                for (int j = 0; j < copySize.y; j++)
                {
                    destination[destinationOffset.y + j, destinationOffset.x + i] = origin[originOffset.y + j, originOffset.x + i];
                }
            }
        }

        #endregion Public methods

        #region Public tree methods

        /// <summary>
        /// Reads the current instance a handle points at. TreeRef carries only a chunk and an
        /// instance index, so that index must still name the same slot in that chunk's array.
        /// </summary>
        public TreeInstance getTreeInstance(TreeRef treeRef)
        {
            Vector2i chunkIndex = treeRef.getChunkIndex();
            return mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.GetTreeInstance(treeRef.getInstanceIndex());
        }

        /// <summary>
        /// TreeInstance is a struct, so it is read, changed through TreeUtil and written back to
        /// the same index. Every tree setter here follows this pattern.
        /// </summary>
        public void setTreeScale(TreeRef treeRef, float widthScale, float heightScale)
        {
            TreeInstance treeInstance = getTreeInstance(treeRef);
            TreeUtil.setScale(ref treeInstance, widthScale, heightScale);

            Vector2i chunkIndex = treeRef.getChunkIndex();
            mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.SetTreeInstance(treeRef.getInstanceIndex(), treeInstance);
        }

        /// <summary>
        /// Same read, change and write-back pattern, for the action progress stored on the
        /// instance.
        /// </summary>
        public void setTreeActionProgress(TreeRef treeRef, float progress)
        {
            TreeInstance treeInstance = getTreeInstance(treeRef);
            TreeUtil.setActionProgress(ref treeInstance, progress);

            Vector2i chunkIndex = treeRef.getChunkIndex();
            mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.SetTreeInstance(treeRef.getInstanceIndex(), treeInstance);
        }

        /// <summary>
        /// Same pattern for the busy flag.
        /// </summary>
        public void setTreeBusy(TreeRef treeRef, bool busy)
        {
            TreeInstance treeInstance = getTreeInstance(treeRef);
            TreeUtil.setBusy(ref treeInstance, busy);

            Vector2i chunkIndex = treeRef.getChunkIndex();
            mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.SetTreeInstance(treeRef.getInstanceIndex(), treeInstance);
        }

        /// <summary>
        /// Height scale the tree had when onGenerationDone ran. Trees appended later have no
        /// snapshot entry and count as 1.0.
        /// </summary>
        public float getOriginalTreeHeight(TreeRef treeRef)
        {
            Vector2i chunkIndex = treeRef.getChunkIndex();
            if (treeRef.getInstanceIndex() < mOriginalInstances[chunkIndex.x, chunkIndex.y].Length)
            {
                return mOriginalInstances[chunkIndex.x, chunkIndex.y][treeRef.getInstanceIndex()].heightScale;
            }
            return 1.0f;
        }

        /// <summary>
        /// Handle for an instance by chunk and index, or null when the chunk is off the grid or the
        /// index is past the chunk's instance count. The handle's position is converted to world
        /// space.
        /// </summary>
        public TreeRef findTree(Vector2i chunkIndex, int instanceIndex)
        {
            if (chunkIndex.x >= 0 && chunkIndex.x < mTerrainComponents.GetLength(0) && chunkIndex.y >= 0 && chunkIndex.y < mTerrainComponents.GetLength(1))
            {
                Terrain terrain = mTerrainComponents[chunkIndex.x, chunkIndex.y];
                if (instanceIndex < terrain.terrainData.treeInstanceCount)
                {
                    TreeInstance treeInstance = terrain.terrainData.GetTreeInstance(instanceIndex);
                    return new TreeRef(treeInstance.prototypeIndex, treeToWorldPosition(treeInstance.position, chunkIndex), chunkIndex, instanceIndex);
                }
            }
            return null;
        }

        public bool treeIsRemoved(TreeRef treeRef)
        {
            return TreeUtil.isRemoved(getTreeInstance(treeRef));
        }

        public bool treeHasResources(TreeRef treeRef)
        {
            return TreeUtil.hasResources(getTreeInstance(treeRef));
        }

        public bool treeIsFullyGrown(TreeRef treeRef)
        {
            // Counts as fully grown once the current height scale is within 0.01 of the original:
            // original 1.2 with current 1.195 qualifies.
            return getTreeInstance(treeRef).heightScale >= getOriginalTreeHeight(treeRef) - 0.01f;
        }

        public bool treeIsCuttable(TreeRef treeRef)
        {
            return treeIsCuttable(getTreeInstance(treeRef));
        }

        public bool treeIsCuttable(TreeInstance instance)
        {
            // Cuttable simply means a height scale above 0.5.
            return instance.heightScale > 0.5f;
        }

        public bool treeIsPlanted(TreeRef treeRef)
        {
            return TreeUtil.isPlanted(getTreeInstance(treeRef));
        }

        public float treeActionProgress(TreeRef treeRef)
        {
            return TreeUtil.getActionProgress(getTreeInstance(treeRef));
        }

        public bool treeBusy(TreeRef treeRef)
        {
            return TreeUtil.isBusy(getTreeInstance(treeRef));
        }

        /// <summary>
        /// Places a tree at a world position: the chunk comes from the position and the instance is
        /// stored chunk-normalized. The returned handle keeps the world position passed in.
        /// </summary>
        public TreeRef addTree(Vector3 worldPosition, int prototypeIndex, float scale, float rotation, bool planted)
        {
            Vector2i chunkIndex;
            Vector3 treePosition = worldToTreePosition(worldPosition, out chunkIndex);
            int instanceIndex = addTree(treePosition, chunkIndex, prototypeIndex, scale, rotation, planted);
            return new TreeRef(prototypeIndex, worldPosition, chunkIndex, instanceIndex);
        }

        /// <summary>
        /// Adds a tree at a chunk-normalized position, or reuses an existing instance of the same
        /// prototype at exactly the same X and Z, so replanting a spot fills the old slot instead
        /// of growing the array. Returns the slot index. New instances go at the end, at the count
        /// read before adding.
        /// </summary>
        public int addTree(Vector3 position, Vector2i chunkIndex, int prototypeIndex, float scale, float rotation, bool planted)
        {
            Terrain terrain = mTerrainComponents[chunkIndex.x, chunkIndex.y];
            TerrainData terrainData = terrain.terrainData;
            int instanceCount = terrainData.treeInstanceCount;

            bool found = false;

            int index = 0;
            for (int i = 0; i < instanceCount; i++)
            {
                TreeInstance treeInstance = terrainData.GetTreeInstance(i);
                // Exact float equality, so only a position copied from an existing instance
                // matches.
                if (treeInstance.prototypeIndex == prototypeIndex && treeInstance.position.x == position.x && treeInstance.position.z == position.z)
                {
                    // A matching slot normally has height scale 0; a positive one is logged but
                    // still overwritten.
                    if (treeInstance.heightScale > 0)
                    {
                        // Hopefully for regrowth, not for respawn!
                        string treeName = TransientSingleton<TerrainManager>.CurrentInstance.getTreeModel(treeInstance.prototypeIndex).getModel().name;
                        UnityEngine.Debug.LogWarning("Adding tree on top of existing tree with scale not zero: prototype: " + treeInstance.prototypeIndex + ", name: " + treeName + ", scale: " + treeInstance.heightScale + ", color: " + treeInstance.color);
                    }

                    // Reused slots get the new scale and planted flag, while the existing rotation
                    // is kept.
                    TreeUtil.restore(ref treeInstance, scale);
                    TreeUtil.setPlanted(ref treeInstance, planted);
                    terrainData.SetTreeInstance(i, treeInstance);

                    index = i;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                TreeInstance instance = new TreeInstance();
                TreeUtil.init(ref instance, prototypeIndex, position, scale, rotation);
                TreeUtil.setPlanted(ref instance, planted);

                index = terrain.terrainData.treeInstanceCount;
                terrain.AddTreeInstance(instance);
            }

            return index;
        }

        /// <summary>
        /// World to chunk space. The chunk index comes from truncating position / ChunkSize.x, used
        /// for both X and Z. X and Z are then normalized within that chunk and Y by ChunkSize.y.
        /// Example with 256-unit chunks: x 600 gives chunk 2 and local 88 / 256 = 0.34375. The
        /// chunk index is not clamped.
        /// </summary>
        private Vector3 worldToTreePosition(Vector3 worldPosition, out Vector2i chunkIndex)
        {
            float cellSize = this.mParameters.Main.ChunkSize.x;

            chunkIndex = new Vector2i((int)(worldPosition.x / cellSize), (int)(worldPosition.z / cellSize));
            return new Vector3((worldPosition.x - chunkIndex.x * cellSize) / cellSize, worldPosition.y / this.mParameters.Main.ChunkSize.y, (worldPosition.z - chunkIndex.y * cellSize) / cellSize);
        }

        /// <summary>
        /// Inverse mapping: scales the normalized position by chunk width and height, then adds the
        /// chunk's world origin.
        /// </summary>
        private Vector3 treeToWorldPosition(Vector3 treePosition, Vector2i chunkIndex)
        {
            float cellSize = this.mParameters.Main.ChunkSize.x;
            Vector3 chunkPosition = new Vector3(cellSize * chunkIndex.x, 0.0f, cellSize * chunkIndex.y);

            return Vector3.Scale(treePosition, new Vector3(cellSize, this.mParameters.Main.ChunkSize.y, cellSize)) + chunkPosition;
        }

        /// <summary>
        /// Brings a removed tree back in the same slot. Planted trees return at scale 1, wild ones
        /// at their snapshot width scale. Wild trees appended after the snapshot have no entry, so
        /// a warning is shown and scale 1 is used.
        /// </summary>
        public void restoreTree(TreeRef treeRef)
        {
            TerrainData terrainData = mTerrainComponents[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y].terrainData;
            int instanceIndex = treeRef.getInstanceIndex();
            TreeInstance treeInstance = terrainData.GetTreeInstance(instanceIndex);

            if (TreeUtil.isPlanted(treeInstance))
            {
                TreeUtil.restore(ref treeInstance, 1.0f);
            }
            else
            { 
                TreeInstance[] originalInstances = this.mOriginalInstances[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y];

                if (instanceIndex < originalInstances.Length)
                {
                    TreeUtil.restore(ref treeInstance, originalInstances[instanceIndex].widthScale);
                }
                else
                {
                    ErrorManager.visualWarning("Respawning cut tree with no original instance: " + treeRef, 120);
                    TreeUtil.restore(ref treeInstance, 1); // For good measure
                }
            }

            terrainData.SetTreeInstance(instanceIndex, treeInstance);
        }

        /// <summary>
        /// Marks a tree removed through TreeUtil and writes it back at the same index, so the array
        /// length stays the same and other handles keep their slots.
        /// </summary>
        public void removeTree(TreeRef treeRef)
        {
            TerrainData terrainData = mTerrainComponents[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y].terrainData;
            int instanceIndex = treeRef.getInstanceIndex();

            TreeInstance treeInstance = terrainData.GetTreeInstance(instanceIndex);
            TreeUtil.remove(ref treeInstance);
            terrainData.SetTreeInstance(instanceIndex, treeInstance);
        }

        /// <summary>
        /// Adds amount to the width scale, stores the result through TreeUtil.setScale, and returns
        /// the width scale the instance ends with.
        /// </summary>
        public float growTree(TreeRef treeRef, float amount)
        {
            TerrainData terrainData = mTerrainComponents[treeRef.getChunkIndex().x, treeRef.getChunkIndex().y].terrainData;
            int instanceIndex = treeRef.getInstanceIndex();

            TreeInstance treeInstance = terrainData.GetTreeInstance(instanceIndex);
            TreeUtil.setScale(ref treeInstance, treeInstance.widthScale + amount);
            terrainData.SetTreeInstance(instanceIndex, treeInstance);
            return treeInstance.widthScale;
        }

        /// <summary>
        /// Puts a young prototype where a cut wild tree stood, keeping the cut tree's height scale
        /// and rotation. It goes through addTree, so an earlier young slot at the exact spot is
        /// reused. Planted trees throw. The cut instance itself is left as it is.
        /// </summary>
        public TreeRef respawnCutTree(TreeRef treeRef, int youngPrototypeIndex)
        {
            TreeInstance instance = getTreeInstance(treeRef);

            if (TreeUtil.isPlanted(instance))
            {
                throw new System.Exception("Trying to respawn planted tree:" + treeRef);
            }

            int index = addTree(instance.position, treeRef.getChunkIndex(), youngPrototypeIndex, instance.heightScale, instance.rotation, false);
            return new TreeRef(youngPrototypeIndex, treeRef.getPosition(), treeRef.getChunkIndex(), index);
        }

        /// <summary>
        /// Replaces a tree with another prototype at the same spot, keeping height scale, rotation
        /// and planted flag. The new instance is added before the old one is removed, and the new
        /// one starts with no resources.
        /// </summary>
        public TreeRef swapTree(TreeRef treeRef, int newPrototypeIndex)
        {
            TreeInstance instance = getTreeInstance(treeRef);
            int index = addTree(instance.position, treeRef.getChunkIndex(), newPrototypeIndex, instance.heightScale, instance.rotation, TreeUtil.isPlanted(instance));
            removeTree(treeRef);

            TreeRef newTreeRef = new TreeRef(newPrototypeIndex, treeRef.getPosition(), treeRef.getChunkIndex(), index);
            setTreeResources(newTreeRef, false);

            return newTreeRef;
        }

        public void setTreeResources(TreeRef treeRef, bool value)
        {
            TreeInstance treeInstance = getTreeInstance(treeRef);
            TreeUtil.setResources(ref treeInstance, value);

            Vector2i chunkIndex = treeRef.getChunkIndex();
            mTerrainComponents[chunkIndex.x, chunkIndex.y].terrainData.SetTreeInstance(treeRef.getInstanceIndex(), treeInstance);
        }

        /// <summary>
        /// Replays saved changes and must run after onGenerationDone. Entries inside the snapshot
        /// range replace their slot but keep the slot's current position; they are skipped with a
        /// warning when the prototype differs. Entries past that range are appended, which keeps
        /// indices right only if each chunk's entries arrive in ascending index order, as
        /// getModifiedTreeInstances produces them. A mismatch is warned about, but the instance is
        /// still added.
        /// </summary>
        public void applyModifiedTreeInstances(List<SerializableTreeInstance> savedInstances)
        {
            for (int i = savedInstances.Count, j = 0; j < i; j++)
            {
                SerializableTreeInstance serializableTreeInstance = savedInstances[j];
                Vector2i chunkIndex = serializableTreeInstance.getChunkIndex();
                int originalInstanceCount = mOriginalInstances[chunkIndex.x, chunkIndex.y].Length;
                Terrain terrain = mTerrainComponents[chunkIndex.x, chunkIndex.y];
                TerrainData terrainData = terrain.terrainData;
                int index = serializableTreeInstance.getIndex();

                if (index < originalInstanceCount)
                {
                    TreeInstance originalInstance = terrainData.GetTreeInstance(serializableTreeInstance.getIndex());
                    TreeInstance newInstance = serializableTreeInstance.createInstance();
                    newInstance.position = originalInstance.position;
                    if (newInstance.prototypeIndex != originalInstance.prototypeIndex)
                    {
                        string str = "Trying to replace tree " + originalInstance.prototypeIndex + ", with tree: " + newInstance.prototypeIndex
                            + ", instance: " + serializableTreeInstance.getIndex() + "/" + originalInstanceCount + ", chunk: " + chunkIndex;
                        ErrorManager.visualWarning(str, 120);
                    }
                    else
                    {
                        terrainData.SetTreeInstance(serializableTreeInstance.getIndex(), newInstance);
                    }
                }
                else
                {
                    if (index != terrainData.treeInstanceCount)
                    {
                        ErrorManager.visualWarning("Tree instance index: " + index + ", doesn't match instance count:  " + terrainData.treeInstanceCount + ", chunk " + chunkIndex + ", original instances: " + originalInstanceCount, 120);
                    }
                    terrain.AddTreeInstance(serializableTreeInstance.createInstance());
                }
            }
        }

        /// <summary>
        /// Builds the save data. For each chunk, slots inside the snapshot are included only when
        /// SerializableTreeInstance.equals reports them changed, and every slot appended after the
        /// snapshot is included. Order is by chunk, then ascending index.
        /// </summary>
        public List<SerializableTreeInstance> getModifiedTreeInstances()
        {
            List<SerializableTreeInstance> serializableTreeInstances = new List<SerializableTreeInstance>();
            for (int i = mTerrainComponents.GetLength(0), j = 0; j < i; j++)
            {
                for (int k = 0; k < i; k++)
                {
                    Terrain terrain = mTerrainComponents[j, k];
                    int originalInstanceCount = mOriginalInstances[j, k].Length;
                    int instanceCount = terrain.terrainData.treeInstanceCount;
                    for (int index = 0; index < originalInstanceCount; index++)
                    {
                        TreeInstance instance = terrain.terrainData.GetTreeInstance(index);
                        if (!SerializableTreeInstance.equals(instance, mOriginalInstances[j, k][index]))
                        {
                            serializableTreeInstances.Add(new SerializableTreeInstance(instance, new Vector2i(j, k), index));
                        }
                    }

                    for (int index = originalInstanceCount; index < instanceCount; index++)
                    {
                        TreeInstance instance = terrain.terrainData.GetTreeInstance(index);
                        serializableTreeInstances.Add(new SerializableTreeInstance(instance, new Vector2i(j, k), index));
                    }
                }
            }
            return serializableTreeInstances;
        }

        /// <summary>
        /// Finds the tree a ray points at. The ray first hits the terrain, and chunks within
        /// SelectionDistance of that point are scanned. Candidates are wild trees with positive
        /// height scale, inside the playable area, horizontally within SelectionDistance of the
        /// camera and in front of it. Each candidate's bounding volumes are placed with the
        /// instance's position, rotation and scale and tested against the ray. The nearest
        /// intersection wins; otherwise the result is null.
        /// </summary>
        public TreeRef treeCast(Ray ray, TreeModelHelper treeModelHelper)
        {
            TreeRef closestTreeRef = null;

            RaycastHit raycastHit;
            if (Physics.Raycast(ray, out raycastHit, float.PositiveInfinity, TerrainConstants.TerrainLayerMask))
            {
                // One volume object is reused for every test.
                OrientedVolume lowPolyStemBounds = new OrientedVolume();

                // Tile coordinates

                float maxDistance = SelectionDistance;
                // Chunk range of the square around the hit, clamped into the grid by getChunk.
                Vector2i chunkStart = getChunk(raycastHit.point - new Vector3(maxDistance, 0, maxDistance));
                Vector2i chunkEnd = getChunk(raycastHit.point + new Vector3(maxDistance, 0, maxDistance));

                // Tree coordinates

                Transform cameraTransform = TransientSingleton<GameCamera>.CurrentInstance.getTransform();
                float minDistance = float.MaxValue;

                Vector3 chunkSize = mParameters.Main.ChunkSize;

                for (int i = chunkStart.x; i <= chunkEnd.x; i++)
                {
                    for (int j = chunkStart.y; j <= chunkEnd.y; j++)
                    {
                        TerrainData terrainData = mTerrainComponents[i, j].terrainData;
                        int instanceCount = terrainData.treeInstanceCount;

                        Vector3 chunkPosition = new Vector3(chunkSize.x * i, 0, chunkSize.z * j);
                        for (int k = 0; k < instanceCount; k++)
                        {
                            TreeInstance treeInstance = terrainData.GetTreeInstance(k);

                            if (!TreeUtil.isPlanted(treeInstance) && treeInstance.heightScale > 0)
                            {
                                Vector3 treePosition = treeInstance.position;
                                // Converts the chunk-normalized position to world space.
                                treePosition = Vector3.Scale(treePosition, chunkSize);
                                treePosition = treePosition + chunkPosition;

                                if (isInPlayableArea(treePosition))
                                {
                                    float distance = (MathUtil.flatten(cameraTransform.position) - MathUtil.flatten(treePosition)).sqrMagnitude;

                                    if (distance < SqrSelectionDistance)
                                    {
                                        // A positive dot product with the camera's forward vector
                                        // means the tree is in front of the camera.
                                        if (Vector3.Dot(treePosition - cameraTransform.position, cameraTransform.forward) > 0)
                                        {
                                            TreeModel treeModel = treeModelHelper.getTreeModel(treeInstance.prototypeIndex);
                                            BoundingVolume[] lowPolyStemBoundss = treeModel.getBounds();
                                            // Instance rotation is in radians and Euler takes
                                            // degrees. Width scale applies to X and Z, height
                                            // scale to Y.
                                            Matrix4x4 matrix = Matrix4x4.TRS(treePosition, Quaternion.Euler(0, (treeInstance.rotation) * Mathf.Rad2Deg, 0), new Vector3(treeInstance.widthScale, treeInstance.heightScale, treeInstance.widthScale));
                                            for (int l = 0; l < lowPolyStemBoundss.Length; l++)
                                            {
                                                lowPolyStemBounds.set(matrix, lowPolyStemBoundss[l]);
                                                float currentDistance;
                                                if (lowPolyStemBounds.intersectsRay(ray, out currentDistance))
                                                {
                                                    if (currentDistance < minDistance)
                                                    {
                                                        closestTreeRef = new TreeRef(treeInstance.prototypeIndex, treePosition, new Vector2i(i, j), k);
                                                        minDistance = currentDistance;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return closestTreeRef;
        }

        /// <summary>
        /// Reports whether bounds overlaps a tree that isRemovable rejects, meaning one of a
        /// Cutting-mode prototype or a planted one. Only trees with positive height scale, within
        /// SelectionDistance of the camera and in front of it, are considered. Each is treated as a
        /// 1-unit cube at its base, and the method returns at the first overlap.
        /// </summary>
        public bool treeIntersection(Bounds bounds, TreeModelHelper treeModelHelper)
        {
            Transform cameraTransform = TransientSingleton<GameCamera>.CurrentInstance.getTransform();
  
            Vector3 terrainSize = mParameters.Main.getTerrainSize();

            Vector3 center = bounds.center;
            // The search square's half-width is the larger horizontal size of bounds.
            float radius2 = Mathf.Max(bounds.size.x, bounds.size.z);
            Vector2i chunkStart = getChunk(center - new Vector3(radius2, 0, radius2));
            Vector2i chunkEnd = getChunk(center + new Vector3(radius2, 0, radius2));

            Vector3 chunkSize = mParameters.Main.ChunkSize;

            for (int i = chunkStart.x; i <= chunkEnd.x; i++)
            {
                for (int j = chunkStart.y; j <= chunkEnd.y; j++)
                {
                    TerrainData terrainData = mTerrainComponents[i, j].terrainData;
                    int instanceCount = terrainData.treeInstanceCount;

                    Vector3 chunkPosition = new Vector3(chunkSize.x * i, 0, chunkSize.z * j);
                    for (int k = 0; k < instanceCount; k++)
                    {
                        TreeInstance treeInstance = terrainData.GetTreeInstance(k);

                        if (treeInstance.heightScale > 0)
                        {
                            Vector3 treePosition = treeInstance.position;
                            treePosition = Vector3.Scale(treePosition, chunkSize);
                            treePosition = treePosition + chunkPosition;

                            {
                                float distance = (MathUtil.flatten(cameraTransform.position) - MathUtil.flatten(treePosition)).sqrMagnitude;

                                if (distance < SqrSelectionDistance && Vector3.Dot(treePosition - cameraTransform.position, cameraTransform.forward) > 0)
                                {
                                    TreeModel treeModel = treeModelHelper.getTreeModel(treeInstance.prototypeIndex);
                                    TreePrototypeParameters treePrototypeParameters = this.mParameters.Trees.TreePrototypes[treeModel.getIndex()];

                                    if (!isRemovable(treePrototypeParameters, treeInstance))
                                    {
                                        // An instance stored with y 0 has no height yet. A
                                        // downward ray from the terrain's full height finds the
                                        // ground so the cube sits on it; only the local copy
                                        // changes.
                                        if (treeInstance.position.y == 0)
                                        {
                                            RaycastHit raycastHit;
                                            Ray raycastRay = new Ray(treePosition + Constants.Vector3Up * terrainSize.y, Constants.Vector3Down);
                                            if (Physics.Raycast(raycastRay, out raycastHit, float.PositiveInfinity, TerrainConstants.TerrainLayerMask))
                                            {
                                                treeInstance.position = new Vector3(treeInstance.position.x, raycastHit.point.y / terrainSize.y, treeInstance.position.z);
                                                treePosition.y = raycastHit.point.y;
                                            }
                                        }

                                        Bounds boundsAA = new Bounds(treePosition, Constants.Vector3One);

                                        if (bounds.Intersects(boundsAA))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True for non-planted trees whose prototype is not harvested by cutting.
        /// </summary>
        private bool isRemovable(TreePrototypeParameters treePrototypeParameters, TreeInstance treeInstance)
        {
            return treePrototypeParameters.GameplayParameters.ProductionMode != ProductionMode.Cutting && !TreeUtil.isPlanted(treeInstance);
        }

        /// <summary>
        /// Lists trees of the given prototypes whose planted flag equals planted, with positive
        /// height scale, inside the playable area and within radius in full 3D distance. The chunk
        /// range is the clamped square around position.
        /// </summary>
        public List<TreeRef> findNearbyTrees(Vector3 position, float radius, int[] prototypeIndices, bool planted)
        {
            Vector3 chunkSize = mParameters.Main.ChunkSize;
            int chunks = mParameters.Main.Chunks;
            Vector2i chunkStart = new Vector2i((int)((position.x - radius) / chunkSize.x), (int)((position.z - radius) / chunkSize.z));
            Vector2i chunkEnd = new Vector2i((int)((position.x + radius) / chunkSize.x), (int)((position.z + radius) / chunkSize.z));

            chunkStart.x = Mathf.Clamp(chunkStart.x, 0, chunks - 1);
            chunkStart.y = Mathf.Clamp(chunkStart.y, 0, chunks - 1);
            chunkEnd.x = Mathf.Clamp(chunkEnd.x, 0, chunks - 1);
            chunkEnd.y = Mathf.Clamp(chunkEnd.y, 0, chunks - 1);

            float sqrRadius = radius * radius;
            List<TreeRef> found = new List<TreeRef>();
            for (int i = chunkStart.x; i <= chunkEnd.x; i++)
            {
                for (int j = chunkStart.y; j <= chunkEnd.y; j++)
                {
                    Vector2i chunkIndex = new Vector2i(i, j);
                    TerrainData terrainData = mTerrainComponents[i, j].terrainData;
                    int instanceCount = terrainData.treeInstanceCount;

                    Vector3 chunkPosition = new Vector3(chunkSize.x * i, 0, chunkSize.z * j);
                    for (int k = 0; k < instanceCount; k++)
                    {
                        TreeInstance treeInstance = terrainData.GetTreeInstance(k);

                        // Array.IndexOf returns −1 when the prototype is not in the list.
                        if (System.Array.IndexOf(prototypeIndices, treeInstance.prototypeIndex) != -1 && planted == TreeUtil.isPlanted(treeInstance) && treeInstance.heightScale > 0)
                        {
                            Vector3 treePosition = treeInstance.position;
                            treePosition = Vector3.Scale(treePosition, chunkSize);
                            treePosition = treePosition + chunkPosition;

                            if (isInPlayableArea(treePosition))
                            {
                                if ((position - treePosition).sqrMagnitude < sqrRadius)
                                {
                                    found.Add(new TreeRef(treeInstance.prototypeIndex, treePosition, chunkIndex, k));
                                }
                            }
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Marks every tree with positive height scale within radius as removed, in place. The
        /// distance ignores height because the tree's Y is replaced by position.y.
        /// </summary>
        public List<TreeRef> removeTrees(Vector3 position, float radius)
        {
            Vector3 chunkSize = mParameters.Main.ChunkSize;
            Vector2i chunkStart = getChunk(position - new Vector3(radius, 0, radius));
            Vector2i chunkEnd = getChunk(position + new Vector3(radius, 0, radius));

            float sqrRadius = radius * radius;
            List<TreeRef> found = new List<TreeRef>();
            for (int i = chunkStart.x; i <= chunkEnd.x; i++)
            {
                for (int j = chunkStart.y; j <= chunkEnd.y; j++)
                {
                    TerrainData terrainData = mTerrainComponents[i, j].terrainData;
                    int instanceCount = terrainData.treeInstanceCount;

                    Vector3 chunkPosition = new Vector3(chunkSize.x * i, 0, chunkSize.z * j);
                    for (int k = 0; k < instanceCount; k++)
                    {
                        TreeInstance treeInstance = terrainData.GetTreeInstance(k);

                        if (treeInstance.heightScale > 0)
                        {
                            Vector3 tewworldPosition = treeInstance.position;
                            tewworldPosition = Vector3.Scale(tewworldPosition, chunkSize);
                            tewworldPosition = tewworldPosition + chunkPosition;
                            tewworldPosition.y = position.y;
                            if ((position - tewworldPosition).sqrMagnitude < sqrRadius)
                            {
                                TreeUtil.remove(ref treeInstance);
                                terrainData.SetTreeInstance(k, treeInstance);
                            }
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Same in-place removal for trees that isRemovable accepts, whatever their height scale.
        /// TerrainManager is notified for each removed tree.
        /// </summary>
        public List<TreeRef> removeSmallTrees(Vector3 position, float radius, TreeModelHelper treeModelHelper)
        {
            Vector3 chunkSize = mParameters.Main.ChunkSize;
            Vector2i chunkStart = getChunk(position - new Vector3(radius, 0, radius));
            Vector2i chunkEnd = getChunk(position + new Vector3(radius, 0, radius));

            float sqrRadius = radius * radius;
            List<TreeRef> found = new List<TreeRef>();
            for (int i = chunkStart.x; i <= chunkEnd.x; i++)
            {
                for (int j = chunkStart.y; j <= chunkEnd.y; j++)
                {
                    TerrainData terrainData = mTerrainComponents[i, j].terrainData;
                    int instanceCount = terrainData.treeInstanceCount;

                    Vector3 chunkPosition = new Vector3(chunkSize.x * i, 0, chunkSize.z * j);
                    for (int k = 0; k < instanceCount; k++)
                    {
                        TreeInstance treeInstance = terrainData.GetTreeInstance(k);
                        TreeModel treeModel = treeModelHelper.getTreeModel(treeInstance.prototypeIndex);
                        TreePrototypeParameters treePrototypeParameters = this.mParameters.Trees.TreePrototypes[treeModel.getIndex()];

                        if (isRemovable(treePrototypeParameters, treeInstance))
                        {
                            Vector3 worldPosition = treeInstance.position;
                            worldPosition = Vector3.Scale(worldPosition, chunkSize);
                            worldPosition = worldPosition + chunkPosition;
                            worldPosition.y = position.y;
                            if ((position - worldPosition).sqrMagnitude < sqrRadius)
                            {
                                TreeUtil.remove(ref treeInstance);
                                terrainData.SetTreeInstance(k, treeInstance);
                                TransientSingleton<TerrainManager>.CurrentInstance.onSmallTreeRemoved(new TreeRef(treeInstance.prototypeIndex, worldPosition, new Vector2i(i, j), k));
                            }
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Rebuilds each chunk array in the clamped square around position. Only instances with
        /// positive height scale lying farther than radius horizontally are copied into the new
        /// array. Because the array is replaced, survivors shift to lower indices, and any stored
        /// TreeRef or snapshot index for these chunks now names whatever fills that slot.
        /// </summary>
        public List<TreeRef> eliminateTreeInstances(Vector3 position, float radius)
        {
            Vector3 chunkSize = mParameters.Main.ChunkSize;
            int chunks = mParameters.Main.Chunks;
            Vector2i chunkStart = new Vector2i((int)((position.x - radius) / chunkSize.x), (int)((position.z - radius) / chunkSize.z));
            Vector2i chunkEnd = new Vector2i((int)((position.x + radius) / chunkSize.x), (int)((position.z + radius) / chunkSize.z));

            chunkStart.x = Mathf.Clamp(chunkStart.x, 0, chunks - 1);
            chunkStart.y = Mathf.Clamp(chunkStart.y, 0, chunks - 1);
            chunkEnd.x = Mathf.Clamp(chunkEnd.x, 0, chunks - 1);
            chunkEnd.y = Mathf.Clamp(chunkEnd.y, 0, chunks - 1);

            float sqrRadius = radius * radius;
            List<TreeRef> found = new List<TreeRef>();
            for (int i = chunkStart.x; i <= chunkEnd.x; i++)
            {
                for (int j = chunkStart.y; j <= chunkEnd.y; j++)
                {
                    TerrainData terrainData = mTerrainComponents[i, j].terrainData;
                    TreeInstance[] treeInstances = terrainData.treeInstances;
                    int instanceCount = treeInstances.Length;

                    List<TreeInstance> treeInstancesNotRemoved = new List<TreeInstance>(treeInstances.Length);

                    Vector3 chunkPosition = new Vector3(chunkSize.x * i, 0, chunkSize.z * j);
                    for (int k = 0; k < instanceCount; k++)
                    {
                        TreeInstance treeInstance = terrainData.GetTreeInstance(k);

                        if (treeInstance.heightScale > 0)
                        {
                            Vector3 tewworldPosition = treeInstance.position;
                            tewworldPosition = Vector3.Scale(tewworldPosition, chunkSize);
                            tewworldPosition = tewworldPosition + chunkPosition;
                            tewworldPosition.y = position.y;
                            if ((position - tewworldPosition).sqrMagnitude > sqrRadius)
                            {
                                treeInstancesNotRemoved.Add(treeInstance);
                            }
                        }
                    }

                    terrainData.treeInstances = treeInstancesNotRemoved.ToArray();
                }
            }

            return found;
        }

        /// <summary>
        /// Wild, living trees of the given prototypes near position, or null when none are found.
        /// The loop re-checks each hit, removing those with zero height or planted, and steps i
        /// back so the next item is not skipped.
        /// </summary>
        public List<TreeRef> findWildPlantsAndTrees(Vector3 position, float radius, int[] prototypeIndices)
        {
            List<TreeRef> found = findNearbyTrees(position, radius, prototypeIndices, false);

            if (found != null && found.Count > 0)
            {
                // Find only the alive ones
                for (int i = 0; i < found.Count; i++)
                {
                    if (getTreeInstance(found[i]).heightScale == 0 || treeIsPlanted(found[i]))
                    {
                        found.RemoveAt(i);
                        i--;
                    }
                }

                return found;
            }

            return null;
        }

        /// <summary>
        /// Only non-planted trees that are cut for resources and are tall enough to be cut
        /// </summary>

        public List<TreeRef> findCuttableTrees(Vector3 position, float radius, TreeModelHelper treeModelHelper)
        {
            // The prototype lookup runs only for non-planted instances. Distance is full 3D, and
            // the chunk range is the square around position clamped into the grid.
            List<TreeRef> found = new List<TreeRef>(16);

            Vector3 chunkSize = mParameters.Main.ChunkSize;
            int chunks = mParameters.Main.Chunks;
            Vector2i chunkStart = new Vector2i((int)((position.x - radius) / chunkSize.x), (int)((position.z - radius) / chunkSize.z));
            Vector2i chunkEnd = new Vector2i((int)((position.x + radius) / chunkSize.x), (int)((position.z + radius) / chunkSize.z));

            chunkStart.x = Mathf.Clamp(chunkStart.x, 0, chunks - 1);
            chunkStart.y = Mathf.Clamp(chunkStart.y, 0, chunks - 1);
            chunkEnd.x = Mathf.Clamp(chunkEnd.x, 0, chunks - 1);
            chunkEnd.y = Mathf.Clamp(chunkEnd.y, 0, chunks - 1);

            float sqrRadius = radius * radius;
            for (int i = chunkStart.x; i <= chunkEnd.x; i++)
            {
                for (int j = chunkStart.y; j <= chunkEnd.y; j++)
                {
                    Vector2i chunkIndex = new Vector2i(i, j);
                    TerrainData terrainData = mTerrainComponents[i, j].terrainData;
                    int instanceCount = terrainData.treeInstanceCount;

                    Vector3 chunkPosition = new Vector3(chunkSize.x * i, 0, chunkSize.z * j);
                    for (int k = 0; k < instanceCount; k++)
                    {
                        TreeInstance treeInstance = terrainData.GetTreeInstance(k);

                        bool found2 = !TreeUtil.isPlanted(treeInstance);
                        if (found2)
                        {
                            TreeModel treeModel = treeModelHelper.getTreeModel(treeInstance.prototypeIndex);
                            TreePrototypeParameters treePrototypeParameters = this.mParameters.Trees.TreePrototypes[treeModel.getIndex()];
                            found2 = treePrototypeParameters.GameplayParameters.ProductionMode == ProductionMode.Cutting && treeIsCuttable(treeInstance);
                        }
                        if (found2)
                        {
                            Vector3 treePosition = treeInstance.position;
                            treePosition = Vector3.Scale(treePosition, chunkSize);
                            treePosition = treePosition + chunkPosition;

                            if (isInPlayableArea(treePosition))
                            {
                                if ((position - treePosition).sqrMagnitude < sqrRadius)
                                {
                                    found.Add(new TreeRef(treeInstance.prototypeIndex, treePosition, chunkIndex, k));
                                }
                            }
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Turns tree and detail drawing on or off per chunk by distance from the camera to the
        /// chunk's ground-level centre: up to 1000 units for chunks in front of the camera, 500 for
        /// those behind. While drawing is off, the object's name gains (NoTrees). Both the flag and
        /// the name change only when the state flips.
        /// </summary>
        public void updateTerrainOclussion(Vector3 cameraPosition, Vector3 cameraDirection)
        {
            float chunks = this.mTerrainComponents.GetLength(0);

            // Half a chunk with Y zeroed, added to the chunk origin to get its ground-level
            // centre.
            Vector3 size = this.mParameters.Main.ChunkSize * 0.5f;
            size.y = 0;

            for (int i = 0; i < chunks; i++)
            {
                for (int j = 0; j < chunks; j++)
                {
                    Terrain terrain = mTerrainComponents[i, j];

                    Vector3 currentChunkPosition = terrain.gameObject.transform.position + size;

                    Vector3 vec = currentChunkPosition - cameraPosition;

                    bool isThisChunkSightHiddenByCamera = Vector3.Dot(currentChunkPosition - cameraPosition, cameraDirection) > 0;
                    float sqrDistanceOverTrigger = isThisChunkSightHiddenByCamera ? 1000 : 500;

                    // The threshold is compared with the plain distance, not the squared one: a
                    // chunk centre 700 units ahead stays drawn, while one 700 units behind does
                    // not.
                    bool drawTreesAndFoliage = vec.magnitude < sqrDistanceOverTrigger;
                    if (terrain.drawTreesAndFoliage != drawTreesAndFoliage)
                    {
                        terrain.drawTreesAndFoliage = drawTreesAndFoliage;
                        terrain.gameObject.name = "Patch (" + i + ", " + j + (drawTreesAndFoliage ? ")" : ") (NoTrees)");
                    }
                }
            }
        }

        /// <summary>
        /// Updates the global shader distance right away. Existing chunks keep the
        /// detailObjectDistance they got when created.
        /// </summary>
        public void setDetailDistance(float detailDistance)
        {
            mDetailDistance = detailDistance;
            Shader.SetGlobalFloat(TerrainShaderIds.DetailDistance, mDetailDistance);
        }

        public void setDetailDensity(float detailDensity)
        {
            mDetailDensity = detailDensity;
        }

        /// <summary>
        /// Chunk under a world position by truncation, clamped into the grid so callers can pass
        /// points off the map.
        /// </summary>
        private Vector2i getChunk(Vector3 position)
        {
            int chunks = this.mParameters.Main.Chunks;
            Vector3 chunkSize = this.mParameters.Main.ChunkSize;
            Vector2i chunkIndex = new Vector2i((int)(position.x / chunkSize.x), (int)(position.z / chunkSize.z));
            chunkIndex.x = Mathf.Clamp(chunkIndex.x, 0, chunks - 1);
            chunkIndex.y = Mathf.Clamp(chunkIndex.y, 0, chunks - 1);

            return chunkIndex;
        }

        /// <summary>
        /// Excludes a 256-unit strip along every edge, with strict bounds: on a 2048-unit map, x
        /// and z must lie strictly between 256 and 1792.
        /// </summary>
        public bool isInPlayableArea(Vector3 position)
        {
            float borderRemove = 256f;
            Vector3 terrainSize = mParameters.Main.getTerrainSize();
            return position.x > borderRemove && position.x < terrainSize.x - borderRemove
                && position.z > borderRemove && position.z < terrainSize.z - borderRemove;
        }

        #endregion Public tree methods
    }
}
