/*
 * Holds the serializable settings tree for terrain generation. The sections cover footprint,
 * heightmap, alphamaps, trees, details, props, backdrops, deposits, sky, visual setups and
 * weather, and TerrainParameters owns one instance of each. Its size getters combine each
 * section's power-of-two base exponent with Main.Chunks to get whole-terrain sample counts.
 * onValidate passes down into the sections with prototype arrays, where most entries rebuild a
 * hidden Name from an assigned asset. setDefaults fills the sections that have defaults and then
 * writes the noise amplitudes, so it must run after the amplitude array exists or is resized.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// Describes the footprint as a square grid of equal chunks: ChunkSize is one chunk's extent
    /// and Chunks is the count along both x and z.
    /// </summary>
    [Serializable]
    public class MainParameters
    {
        [Tooltip( "How big in meters the terrain is going to be" )]
        public Vector3 ChunkSize;

        [Tooltip( "How many map objects are we going to split the terrain into" )]
        [Range( 1, 8 )]
        public int Chunks = 2;

        public MainParameters()
        {
        }

        /// <summary>
        /// Restores a 2 by 2 grid of chunks that are 512 by 512 across with a y extent of 256.
        /// </summary>
        public void setDefault()
        {
            Chunks = 2;
            ChunkSize = new Vector3( 512, 256, 512 );
        }

        /// <summary>
        /// Only x and z are multiplied, because chunks tile horizontally and share one height
        /// extent; the defaults give (1024, 256, 1024).
        /// </summary>
        public Vector3 getTerrainSize()
        {
            return new Vector3( ChunkSize.x * Chunks, ChunkSize.y, ChunkSize.z * Chunks );
        }
    }

    /// <summary>
    /// Settings for building height samples; the sample count per chunk comes from ChunkBaseSize as
    /// an exponent rather than a direct size.
    /// </summary>
    [Serializable]
    public class HeightmapParameters
    {
        public HeightmapAlgorithm Algorithm;

        [PowerSlider( 5, 12, 1 )]
        [Tooltip( "The base size for the Heightmap, the actual size will be 2^Base+1" )]
        public int ChunkBaseSize = 8;

        [Tooltip( "This controls how high mountains are going to be at various frequencies. In meters." )]
        [Range( 0, 1 )]
        public float[] NoiseAmplitudes;

        [Tooltip( "This will make lower heights flatter" )]
        public bool SquashHeights;

        public float SquashFactor;
        public float SquashOffset;
        public float DistanceHeightOffset;
        public bool Smooth;

        public HeightmapParameters()
        {
        }

        /// <summary>
        /// Allocates a fresh, zero-filled amplitude array of NoiseAmplitudeCount entries;
        /// TerrainParameters.setDefaults fills it afterwards, so calling this alone leaves every
        /// amplitude at 0.
        /// </summary>
        public void setDefault()
        {
            ChunkBaseSize = 8;
            NoiseAmplitudes = new float[TerrainParameters.NoiseAmplitudeCount];
            Algorithm = HeightmapAlgorithm.DiamondSquare;
            SquashHeights = true;
            SquashFactor = 10;
            SquashOffset = 2;
            Smooth = true;
            DistanceHeightOffset = 0;
        }

        /// <summary>
        /// Gives 2^Base + 1 samples per chunk side: the default base 8 gives 257, and the slider's
        /// 5 to 12 spans 33 to 4097.
        /// </summary>
        public int getChunkSize()
        {
            return MathUtil.intPow( 2, ChunkBaseSize ) + 1;
        }
    }

    /// <summary>
    /// One ground texture layer, as listed in VisualSetup.Textures.
    /// </summary>
    [Serializable]
    public class TextureParameters
    {
        [HideInInspector]
        public string Name;

        public Texture2D Albedo;
        public Texture2D Normal;

        [Range( 0, 1 )]
        public float Metallic;

        [Range( 1, 64 )]
        public float Tiling = 16;

        public TextureParameters()
        {
        }

        /// <summary>
        /// Name is hidden in the inspector and rebuilt from Albedo on every validation, so it
        /// follows the assigned texture instead of being typed.
        /// </summary>
        public void onValidate()
        {
            Name = EditorUtil.getCleanName( Albedo );
        }
    }

    /// <summary>
    /// Settings for splat-map resolution and for blending in slope and height textures by gradient
    /// and altitude thresholds.
    /// </summary>
    [Serializable]
    public class AlphamapParameters
    {
        [PowerSlider( 5, 12, 0 )]
        [Tooltip( "The base size for the Alphamap chunk, the actual size will be 2^Base+1" )]
        public int ChunkBaseSize = 8;

        [Tooltip( "Above this gradient, we start using the texture" )]
        [Range( 0, 5 )]
        public float SlopeTextureMinGradient;

        [Tooltip( "How quickly we transition to the full on texture" )]
        [Range( 0, 5 )]
        public float SlopeTextureTransition;

        [Tooltip( "Above this height, we start using the texture" )]
        [Range( 0, 20 )]
        public float HighTextureHeight;

        [Tooltip( "How quickly we transition to the full on texture" )]
        [Range( 0, 20 )]
        public float HighTextureTransition;

        public AlphamapParameters()
        {
        }

        public void setDefault()
        {
            ChunkBaseSize = 8;
            SlopeTextureMinGradient = 0.1f;
            SlopeTextureTransition = 0.8f;
            HighTextureHeight = 12;
            HighTextureTransition = 3;
        }

        /// <summary>
        /// Unlike the heightmap there is no extra sample: base 8 gives 256 per chunk side.
        /// </summary>
        public int getChunkSize()
        {
            return MathUtil.intPow( 2, ChunkBaseSize );
        }
    }

    [Serializable]
    public class TreeVariation
    {
        [HideInInspector]
        public string Name;

        [Header( "Model textures" )]
        public Texture2D Albedo;

        public Texture2D Normal;
        public Texture2D Detail;
        public Texture2D Harvested;
        public Texture2D Diseased;

        [Header( "Billboard textures" )]
        public Texture2D BillboardAlbedo;

        public Texture2D BillboardNormal;
        public Texture2D BillboardHarvested;
        public Texture2D BillboardDiseased;

        private Texture2D mBillboardTexture;
        private Texture2D mTexture;

        [Header( "Parameters" )]
        public Color Color = Constants.ColorWhite;

        [Range( 0, 1 )]
        public float AmbientOcclusionFactor = 1;

        public TreeVariation()
        {
        }

        /// <summary>
        /// Rebuilds the hidden Name from Albedo each time the owning prototype is validated.
        /// </summary>
        public void onValidate()
        {
            Name = EditorUtil.getCleanName( Albedo );
        }
    }

    /// <summary>
    /// Settings for one kind of tree: its models, its visual variations, its gameplay data, and
    /// where and how densely it is placed.
    /// </summary>
    [Serializable]
    public class TreePrototypeParameters
    {
        public string Name;

        public GameObject Prefab;
        public GameObject YoungPrefab;
        public int UiOrder;

        public Texture2D Icon;
        private Texture2D mRescaledIcon;

        public TreeVariation[] Variations;

        public CultivationParameters CultivationParameters;
        public GameplayParameters GameplayParameters;
        public GameplayParameters SecondaryGameplayParameters;

        public bool PlaceInWorld = true;
        public bool PlaceInMargins = true;

        [Range( 0.01f, 1 )]
        public float Amount = 1;

        public FloatRange AltitudeRange = new FloatRange( 0, 1 );
        public FloatRange GradientRange = new FloatRange( 0, 1 );
        public IntRange ClumpSize = new IntRange( 1, 1 );

        public TreePrototypeParameters()
        {
        }

        /// <summary>
        /// Refreshes each variation's Name; Variations must be non-null here because the loop has
        /// no guard.
        /// </summary>
        public void onValidate()
        {
            foreach ( TreeVariation variation in Variations )
            {
                variation.onValidate();
            }
        }

        /// <summary>
        /// Comparison ordering by UiOrder ascending: orders 3 and 5 give -2, so the first goes
        /// earlier.
        /// </summary>
        public static int compare( TreePrototypeParameters a, TreePrototypeParameters b )
        {
            return a.UiOrder - b.UiOrder;
        }

        /// <summary>
        /// The string key is "tree_" plus the lower-cased form of Name, the same key
        /// TreeRef.getName builds.
        /// </summary>
        public string getLocalizedName()
        {
            return StringList.get( "tree_" + Util.camelCaseToLowerCase( Name ) );
        }

        /// <summary>
        /// Rescales Icon on first use and caches the result in mRescaledIcon; later calls return
        /// the cached texture, and Unity's null check also reports a destroyed texture as null, so
        /// a destroyed cache is rebuilt.
        /// </summary>
        public Texture2D getIcon()
        {
            if ( mRescaledIcon == null )
            {
                mRescaledIcon = Util.rescaleIcon( Icon );
            }

            return mRescaledIcon;
        }
    }

    [Serializable]
    public class CultivationParameters
    {
        public bool CanBeCultivated;
        public string CultivationTech;
        public string PlantingSeason;
        public float DiseaseResistance;
        public int SpacingMultiplier = 1;

        public CultivationParameters()
        {
        }
    }

    [Serializable]
    public class GameplayParameters
    {
        public ProductionMode ProductionMode;

        [Tooltip( "Format: resource1 amount1, resource2 amount2" )]
        public string ProducedResources;

        public string BonusResources;
        public float BonusResourcesChance;

        [Tooltip( "When is this tree available for gathering" )]
        public string SeasonalAvailability;

        public string CollectionTech;

        public GameplayParameters()
        {
        }
    }

    /// <summary>
    /// Global tree density settings plus the list of tree prototypes that arrange can reorder.
    /// </summary>
    [Serializable]
    public class TreeParameters
    {
        [Range( 0, 1 )]
        public float Amount;

        [Range( 0, 20 )]
        public float Spread;

        [Range( 0, 0.9f )]
        public float ScaleVariance;

        public TreePrototypeParameters[] TreePrototypes;

        /// <summary>
        /// -1 can never be an index into TreePrototypes, so it can stand for "no prototype".
        /// </summary>
        public const int InvalidTreeIndex = -1;

        public TreeParameters()
        {
        }

        /// <summary>
        /// Resets only the three density values; TreePrototypes is left as is.
        /// </summary>
        public void setDefaults()
        {
            Amount = 0.5f;
            Spread = 10;
            ScaleVariance = 0.2f;
        }

        /// <summary>
        /// TreePrototypes is null-checked here, unlike the arrays in most other sections.
        /// </summary>
        public void onValidate()
        {
            if ( TreePrototypes != null )
            {
                foreach ( TreePrototypeParameters tree in TreePrototypes )
                {
                    tree.onValidate();
                }
            }
        }

        /// <summary>
        /// Sorts TreePrototypes in place, so after this call each array index may name a different
        /// prototype than before.
        /// </summary>
        public void arrange()
        {
            Array.Sort( TreePrototypes, treeComparer );
        }

        /// <summary>
        /// Orders prototypes by several keys, each used only when the earlier ones tie:
        /// placed-in-world before the rest, then higher ProductionMode first, then secondary
        /// ProductionMode, then the two resource strings, and finally Name.
        /// </summary>
        private int treeComparer( TreePrototypeParameters a, TreePrototypeParameters b )
        {
            if ( a.PlaceInWorld && !b.PlaceInWorld )
            {
                return -1;
            }

            if ( b.PlaceInWorld && !a.PlaceInWorld )
            {
                return 1;
            }

            // The subtraction b - a sorts descending: with a at 1 and b at 2 the result is 1, so a
            // goes after b.
            if ( a.GameplayParameters.ProductionMode != b.GameplayParameters.ProductionMode )
            {
                return b.GameplayParameters.ProductionMode - a.GameplayParameters.ProductionMode;
            }

            if ( a.SecondaryGameplayParameters.ProductionMode != b.SecondaryGameplayParameters.ProductionMode )
            {
                return b.SecondaryGameplayParameters.ProductionMode - a.SecondaryGameplayParameters.ProductionMode;
            }

            // string.CompareTo uses culture-sensitive ordering, not ordinal byte order.
            if ( a.GameplayParameters.ProducedResources != b.GameplayParameters.ProducedResources )
            {
                return a.GameplayParameters.ProducedResources.CompareTo( b.GameplayParameters.ProducedResources );
            }

            if ( a.SecondaryGameplayParameters.ProducedResources != b.SecondaryGameplayParameters.ProducedResources )
            {
                return a.SecondaryGameplayParameters.ProducedResources.CompareTo( b.SecondaryGameplayParameters.ProducedResources );
            }

            // Name is the last tie-break, so two entries compare equal only if every key matches,
            // including Name.
            return a.Name.CompareTo( b.Name );
        }
    }

    /// <summary>
    /// Placement and gameplay settings for one grass or detail type; the ranges bound where it may
    /// appear and how large each instance is.
    /// </summary>
    [Serializable]
    public class DetailPrototypeParameters
    {
        [HideInInspector]
        public string Name;

        public UnityEngine.Object Asset;

        [Header( "Gameplay" )]
        public bool Edible;

        [Range( 1, 10 )]
        public int MaxDensity = 5;

        public bool Billboard;

        [Header( "Size" )]
        public FloatRange WidthRange = new FloatRange( 0.75f, 1.5f );

        public FloatRange HeightRange = new FloatRange( 1, 2 );

        [Header( "Distrubution" )]
        public float ClumpDistance = 50;

        public FloatRange ClumpRange = new FloatRange( 0, 1 );
        public FloatRange AltitudeRange = new FloatRange( 0, 10 );
        public FloatRange HumidityRange = new FloatRange( 0, 0.5f );
        public FloatRange GradientRange = new FloatRange( 0, 10 );

        public string ProducedResources = string.Empty;

        public DetailPrototypeParameters()
        {
        }

        /// <summary>
        /// Rebuilds the hidden Name from Asset on each validation.
        /// </summary>
        public void onValidate()
        {
            Name = EditorUtil.getCleanName( Asset );
        }
    }

    /// <summary>
    /// A named group of interchangeable models.
    /// </summary>
    [Serializable]
    public class ModelVariations
    {
        [HideInInspector]
        public string Name;

        public GameObject[] Variations;

        public ModelVariations()
        {
        }

        /// <summary>
        /// An empty array leaves Name as it was; the name comes from the first model only.
        /// </summary>
        public void onValidate()
        {
            if ( Variations.Length > 0 )
            {
                Name = EditorUtil.getCleanName( Variations[0] );
            }
        }
    }

    /// <summary>
    /// Placement settings for one group of props.
    /// </summary>
    [Serializable]
    public class PropSetParameters
    {
        public string Name;
        public string ContextAction;
        public string ProducedResources;
        public string MiningTech;

        public ModelVariations[] Models;

        [Range( 0.01f, 1 )]
        public float Amount = 0.5f;

        [Range( 5, 100 )]
        public float Spread = 10;

        [Tooltip( "At which height should we place these props" )]
        public FloatRange AltitudeRange = new FloatRange( 0, 10 );

        [Tooltip( "At which slope angles should we place these props" )]
        public FloatRange AngleRange = new FloatRange( 0, 10 );

        [Range( 0, 0.9f )]
        public float ScaleVariance = 0.1f;

        public bool UseTerrainOrientation = true;

        public PropSetParameters()
        {
        }

        /// <summary>
        /// Refreshes the Name of each model group; Models must be non-null here.
        /// </summary>
        public void onValidate()
        {
            foreach ( ModelVariations variation in Models )
            {
                variation.onValidate();
            }
        }
    }

    [Serializable]
    public class PropParameters
    {
        public PropSetParameters[] PropSets;

        public PropParameters()
        {
        }

        public void onValidate()
        {
            foreach ( PropSetParameters propSet in PropSets )
            {
                propSet.onValidate();
            }
        }
    }

    /// <summary>
    /// Detail-map resolution plus the list of detail prototypes.
    /// </summary>
    [Serializable]
    public class DetailParameters
    {
        [PowerSlider( 5, 12, 0 )]
        [Tooltip( "The base size for the Detail map, the actual size will be 2^Base+1" )]
        public int ChunkBaseSize = 8;

        public Texture2D DetailSnowTexture;
        public Color GrassColorVariation;
        public DetailPrototypeParameters[] DetailPrototypes;

        public DetailParameters()
        {
        }

        public void onValidate()
        {
            foreach ( DetailPrototypeParameters detailPrototype in DetailPrototypes )
            {
                detailPrototype.onValidate();
            }
        }

        /// <summary>
        /// No extra sample here either: base 8 gives 256 per chunk side.
        /// </summary>
        public int getChunkSize()
        {
            return MathUtil.intPow( 2, ChunkBaseSize );
        }
    }

    /// <summary>
    /// One ring of backdrop models, with a count, a distance and its own model groups.
    /// </summary>
    [Serializable]
    public class BackdropLayerParameters
    {
        public string Name;
        public int Count;

        [Tooltip( "Distance will be TerrainSize * sqrt(2) + distance" )]
        public float Distance;

        public ModelVariations[] Models;

        public BackdropLayerParameters()
        {
        }

        public void onValidate()
        {
            foreach ( ModelVariations variation in Models )
            {
                variation.onValidate();
            }
        }
    }

    /// <summary>
    /// Backdrop layers plus one scale range shared by all of them.
    /// </summary>
    [Serializable]
    public class BackdropParameters
    {
        public BackdropLayerParameters[] Layers;
        public FloatRange ScaleRange = new FloatRange( 600, 1000 );

        public BackdropParameters()
        {
        }

        public void onValidate()
        {
            foreach ( BackdropLayerParameters layer in Layers )
            {
                layer.onValidate();
            }
        }
    }

    /// <summary>
    /// A height band and the deposit prototypes that may be placed in it.
    /// </summary>
    [Serializable]
    public class DepositParameters
    {
        public float MinHeight;
        public float MaxHeight = 20;
        public DepositPrototypeParameters[] Prototypes;

        public DepositParameters()
        {
        }

        public void onValidate()
        {
            foreach ( DepositPrototypeParameters prototype in Prototypes )
            {
                prototype.onValidate();
            }
        }
    }

    [Serializable]
    public class DepositPrototypeParameters
    {
        public string Name;

        public string ProducedResources;
        public string MiningTech;

        public Texture2D PrimalVisionTexture;
        [Range( 0, 1 )]
        public float Abundance;

        public ModelVariations[] Models;
        public ModelVariations[] ExhaustedModels;

        public DepositPrototypeParameters()
        {
        }

        /// <summary>
        /// Only Models is walked here, so ExhaustedModels names are not refreshed by validation.
        /// </summary>
        public void onValidate()
        {
            foreach ( ModelVariations variation in Models )
            {
                variation.onValidate();
            }
        }
    }

    /// <summary>
    /// The list of sky textures with their colors.
    /// </summary>
    [Serializable]
    public class SkyParameters
    {
        public SkyPrototypeParameters[] Skies;

        public SkyParameters()
        {
        }

        public void onValidate()
        {
            foreach ( SkyPrototypeParameters sky in Skies )
            {
                sky.onValidate();
            }
        }
    }

    [Serializable]
    public class SkyPrototypeParameters
    {
        [HideInInspector]
        public string Name;

        public Texture2D Texture;
        public Color Color;

        public SkyPrototypeParameters()
        {
        }

        /// <summary>
        /// Rebuilds the hidden Name from Texture.
        /// </summary>
        public void onValidate()
        {
            Name = EditorUtil.getCleanName( Texture );
        }
    }

    /// <summary>
    /// One complete look for the world: sky gradient, scattering, light, tree and prop variation
    /// choice, detail tint and ground textures, selectable by Id.
    /// </summary>
    [Serializable]
    public class VisualSetup
    {
        public string Id;

        [Header( "Sky" )]
        public Color SkyColor = Constants.ColorBlue;
        public Color HorizonColor = Constants.ColorCyan;

        [Range( 0, 20 )]
        public float GradientFactor = 4;

        [Range( -1, 1 )]
        public float GradientOffset = 0;

        [Range( 0, 500 )]
        public float ScatteringHeight = 200;

        [Range( 0, 1 )]
        public float ScatteringExcludeFarPixels = 1;

        [Range( 0, 0.01f )]
        public float ScatteringIntensity = 0.001f;

        [Header( "Light" )]
        public Color LightColor = Constants.ColorWhite;
        public Color LightAmbient = Constants.ColorGray;
        public float LightAngle = 45;

        [Header( "Trees" )]
        public int TreeVariationIndex;
        public Color TreeHiddenColor;

        [Header( "Props" )]
        public int PropVariationIndex;

        [Header( "Details" )]
        [Tooltip( "RGB is an additive tint, where 128 is neutral. Alpha is multiplicative." )]
        public Color GrassTint = new Color32( 128, 128, 128, 255 );
        public float DetailSnowAmount = 0;
        public bool ShowBlueDetails = false;
        public bool ShowGreenDetails = false;

        [Header( "Ground Textures" )]
        public TextureParameters[] Textures;

        public VisualSetup()
        {
        }

        public void onValidate()
        {
            foreach ( TextureParameters tp in Textures )
            {
                tp.onValidate();
            }
        }

        /// <summary>
        /// Red is fixed at 2, and green and blue are 2 when that detail channel is shown or 0.5
        /// when it is not; the three-argument Color constructor leaves alpha at 1.
        /// </summary>
        public Color getDetailCutoff()
        {
            return new Color( 2, ShowGreenDetails ? 2 : 0.5f, ShowBlueDetails ? 2 : 0.5f );
        }

        /// <summary>
        /// Returns Id, so lists and debug output show the setup's identifier.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }
    }

    [Serializable]
    public class VisualParameters
    {
        public VisualSetup[] Setups;

        [Range( 0, 1 )]
        public float ShadowStrenght = 0.5f;

        public VisualParameters()
        {
        }

        /// <summary>
        /// Setups is null-checked before the nested textures are validated.
        /// </summary>
        public void onValidate()
        {
            if ( Setups != null )
            {
                foreach ( VisualSetup setup in Setups )
                {
                    setup.onValidate();
                }
            }
        }
    }

    [Serializable]
    public class WeatherCondition
    {
        public string Name;
        public GameObject EffectPrefab;
        public int SkyIndex;
        public bool Snowy;
        public bool OverrideFogColor;
        public float LightMultiplier = 1;
        public float SunReflectionFactor = 1;
        public float FogMultiplier = 1;

        public WeatherCondition()
        {
        }
    }

    [Serializable]
    public class WeatherParameters
    {
        public WeatherCondition[] WeatherConditions;

        public WeatherParameters()
        {
        }
    }

    /// <summary>
    /// The root of the settings tree that the editor component holds and that the other sections
    /// hang from.
    /// </summary>
    [Serializable]
    public class TerrainParameters
    {
        /// <summary>
        /// Static and writable, so changing it affects every later updateAmplitudes and
        /// HeightmapParameters.setDefault call across all instances.
        /// </summary>
        public static int NoiseAmplitudeCount = 10;
        private GameObject[] mPrefabs;

        // This path is relative to the Assets folder. Note that the Unity's assetdatabase uses
        // forward slash '/' and must do also when using the Serializer.
        public string FilePath = "Assets/Custom/Resources/Terrain/terrain.xml";

        //The main parameters, such as size.
        public MainParameters Main = new MainParameters();

        //All the parameters for the heightmap.
        public HeightmapParameters Heightmap = new HeightmapParameters();

        //All the parameters for the alphamaps
        public AlphamapParameters Alphamap = new AlphamapParameters();

        //All the parameters for the trees
        public TreeParameters Trees = new TreeParameters();

        //All the parameters for the details
        public DetailParameters Details = new DetailParameters();

        //All the parameters for the props
        public PropParameters Props = new PropParameters();

        //All the parameters for the terrain backdrop
        public BackdropParameters Backdrops = new BackdropParameters();

        //All the parameters for the terrain deposits
        public DepositParameters Deposits = new DepositParameters();

        //All the parameters for the sky
        public SkyParameters Sky = new SkyParameters();

        //All visual setups such as summer/winter
        public VisualParameters VisualParameters = new VisualParameters();

        public WeatherParameters Weather = new WeatherParameters();

        /// <summary>
        /// The Heightmap field initializer creates a section with no amplitude array, so this check
        /// is true on every construction and new instances start with defaults.
        /// </summary>
        public TerrainParameters()
        {
            //HACK: Prevents deserialization from breaking
            if ( Heightmap.NoiseAmplitudes == null )
            {
                setDefaults();
            }
        }

        /// <summary>
        /// Only Main, Heightmap, Alphamap and Trees have defaults; the other sections keep their
        /// field initializers.
        /// </summary>
        public void setDefaults()
        {
            Main.setDefault();
            Heightmap.setDefault();
            Alphamap.setDefault();
            Trees.setDefaults();
            // Must run after Heightmap.setDefault so the loop below fills an array of exactly
            // NoiseAmplitudeCount entries.
            updateAmplitudes();
            float amplitude = 0.5f;

            // Each octave gets half the previous amplitude: 0.5, 0.25, 0.125, down to about
            // 0.00098 for the tenth of 10.
            for ( int i = 0; i < Heightmap.NoiseAmplitudes.Length; i++ )
            {
                Heightmap.NoiseAmplitudes[i] = amplitude;
                amplitude *= 0.5f;
            }
        }

        /// <summary>
        /// Walks only the sections with prototype arrays; Main, Heightmap, Alphamap and Weather
        /// have nothing to validate.
        /// </summary>
        public void onValidate()
        {
            Trees.onValidate();
            VisualParameters.onValidate();
            Props.onValidate();
            Details.onValidate();
            Backdrops.onValidate();
            Deposits.onValidate();
            Sky.onValidate();
        }

        /// <summary>
        /// Array.Resize keeps the existing entries up to the new length, pads with zeros, and
        /// creates a zeroed array when the field is null.
        /// </summary>
        public void updateAmplitudes()
        {
            Array.Resize( ref Heightmap.NoiseAmplitudes, NoiseAmplitudeCount );
        }

        /// <summary>
        /// Chunks share their border samples: with base 8 and 2 chunks this gives 256 * 2 + 1 =
        /// 513, not 2 * 257.
        /// </summary>
        public int getHeightmapSize()
        {
            return MathUtil.intPow( 2, Heightmap.ChunkBaseSize ) * Main.Chunks + 1;
        }

        /// <summary>
        /// 256 * 2 = 512 with defaults; there is no shared border sample.
        /// </summary>
        public int getAlphamapSize()
        {
            return MathUtil.intPow( 2, Alphamap.ChunkBaseSize ) * Main.Chunks;
        }

        /// <summary>
        /// Same arithmetic as the alphamap, using the detail base size.
        /// </summary>
        public int getDetailSize()
        {
            return MathUtil.intPow( 2, Details.ChunkBaseSize ) * Main.Chunks;
        }

        /// <summary>
        /// World distance between neighboring height samples: 512 / 2^8 = 2 with defaults.
        /// </summary>
        public float getHeightCellSize()
        {
            return Main.ChunkSize.x / MathUtil.intPow( 2, Heightmap.ChunkBaseSize );
        }

        /// <summary>
        /// Only the tree prototypes have an ordering to apply.
        /// </summary>
        public void arrange()
        {
            Trees.arrange();
        }
    }
}
