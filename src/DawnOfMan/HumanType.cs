/*
 * Extends BeingType with human assets. After the base load, it deserializes settings into a
 * private State, then loads six age and gender icons, body prefabs per outfit, and numbered head
 * prefabs per super era, age and gender. Finally it sets the inherited mModels to the "Default"
 * outfit. The getters index these arrays by casting enums to int, so the arrays depend on those
 * enum values. Icons copied during rescaling are tracked so destroy can release them.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
  public class OutfitColorSet
  {
    public OutfitColors Resident;
    public OutfitColors Migrant;
    public OutfitColors Raider;
    public OutfitColors Trader;
  }

  public class OutfitColors
  {
    public ColorSetup[] ColorSetups;
  }

  public class ColorSetup
  {
    public Color32 Primary;
    public Color32 Secondary;
  }

  public class HumanType : BeingType
  {
    /// <summary>
    /// Receives data from Deserializer.deserializePath. The two color sets are non-null before
    /// deserialization runs.
    /// </summary>
    class State
    {
      public SlotDefinition[] ChildSlots;
      public SlotDefinition[] OldSlots;
      public string[] Outfits;
      public Color32[] SkinColors;
      public Color32[] HairColors;
      public Color32[] HairOldColors;
      public OutfitColorSet StoneAgeColors = new OutfitColorSet();
      public OutfitColorSet MetalAgeColors = new OutfitColorSet();
    }
    
    /// <summary>
    /// Keyed by outfit name. Each array has six slots indexed by getModelIndex.
    /// </summary>
    private Dictionary<string, GameObject[]> mOutfitModels = new Dictionary<string, GameObject[]>();
    /// <summary>
    /// Indexed as [superEra, age, gender]. The dimensions 2, 3 and 2 match the loop bounds in load.
    /// Each cell holds the heads found by loadHeads.
    /// </summary>
    private GameObject[,,][] mHeadModels = new GameObject[2, 3, 2][];

    /// <summary>
    /// Indexed as [gender, age], which is the reverse of the head array's order.
    /// </summary>
    private Texture2D[,] mIcons = new Texture2D[2, 3];
    private List<Texture2D> mCreatedTextures = new List<Texture2D>();
    private State mState = new State();

    public override void load(string path)
    {
      base.load(path);

      Deserializer.deserializePath(path, mState, new DeserializerState()
      {
      });

      // For a path ".../x/name", filename is "name" and root is ".../x". Icons are then read from
      // root + "/icon_name_young_male" and the similar paths below.
      string filename = System.IO.Path.GetFileNameWithoutExtension(path);
      string root = System.IO.Path.GetDirectoryName(path);
      // load icons
      setIcon(Gender.Male, Age.Young, root + "/icon_" + filename + "_young_male");
      setIcon(Gender.Male, Age.Adult, root + "/icon_" + filename + "_adult_male");
      setIcon(Gender.Male, Age.Old,   root + "/icon_" + filename + "_old_male");
      setIcon(Gender.Female, Age.Young, root + "/icon_" + filename + "_young_female");
      setIcon(Gender.Female, Age.Adult, root + "/icon_" + filename + "_adult_female");
      setIcon(Gender.Female, Age.Old,   root + "/icon_" + filename + "_old_female");

      // load the various models
      for(int i = 0; i < mState.Outfits.Length; ++i)
      {
        loadModel(root, filename, Age.Young, Gender.Male, mState.Outfits[i]);
        loadModel(root, filename, Age.Young, Gender.Female, mState.Outfits[i]);
        loadModel(root, filename, Age.Adult, Gender.Male, mState.Outfits[i]);
        loadModel(root, filename, Age.Adult, Gender.Female, mState.Outfits[i]);
      }
      
      // load the various heads
      for (int i = 0; i < 2; ++i)
      {
        for(int j = 0; j < 3; ++j)
        {
          for(int k = 0; k < 2; ++k)
          {
            // These casts assume SuperEra, Age and Gender use the underlying values 0..1, 0..2 and
            // 0..1.
            loadHeads(root, (SuperEra)i, (Age)j, (Gender)k);
          }
        }
      }
      // Throws KeyNotFoundException when no outfit named "Default" was listed in Outfits.
      mModels = mOutfitModels["Default"];
    }

    /// <summary>
    /// Only the rescaled copies recorded by setIcon are destroyed here, not the textures that were
    /// loaded originally.
    /// </summary>
    public override void destroy()
    {
      base.destroy();
      for(int i = 0; i < mCreatedTextures.Count; ++i)
      {
        UnityEngine.Object.Destroy(mCreatedTextures[i]);
      }
    }

    private void loadModel(string root, string filename, Age age, Gender gender, string suffix)
    {
      // The outfit name appears both as a folder and as the prefab suffix, for example root +
      // "/Outfits/Default/Prefab" + camel-cased id + "Adult" + "Male" + "Default".
      string path = root + "/Outfits/" + suffix + "/Prefab" + Util.lowerCaseToCamelCase(getId()) + age.ToString() + gender.ToString() + suffix;
      // Whatever tryLoad returns is stored, so a missing prefab leaves its slot empty.
      GameObject model = ResourceUtil.tryLoad<GameObject>(path);
      GameObject[] outfit;
      if(!mOutfitModels.TryGetValue(suffix, out outfit))
      {
        // Six slots cover three ages times two genders.
        outfit = new GameObject[6];
        mOutfitModels.Add(suffix, outfit);
      }
      outfit[getModelIndex(age, gender)] = model;
      if(age == Age.Adult)
      {
        outfit[getModelIndex(Age.Old, gender)] = model;
      }
    }

    private void loadHeads(string root, SuperEra superEra, Age age, Gender gender)
    {
      string path = root + "/Heads/" + superEra.ToString() + "/Prefab" + Util.lowerCaseToCamelCase(getId()) + age.ToString() + gender.ToString() + superEra.ToString() + "Head";
      List<GameObject> list = new List<GameObject>();
      // Tries suffixes 01 to 99 and stops at the first gap. If files 01, 02 and 04 exist, only two
      // heads are kept.
      for(int i = 1; i < 100; ++i)
      {
        // Pads single digits to two characters, so 7 becomes "07".
        string suffix = (i < 10)?("0" + i):i.ToString();
        GameObject head = ResourceUtil.tryLoad<GameObject>(path + suffix);
        if(head != null)
        {
          list.Add(head);
        }
        else
        {
          break;
        }
      }
      mHeadModels[(int)superEra, (int)age, (int)gender] = list.ToArray();
    }

    private void setIcon(Gender gender, Age age, string path)
    {
      // rescaleIcon may return the original texture. Only a distinct copy is recorded for
      // destruction.
      Texture2D original = ResourceUtil.load<Texture2D>(path);
      Texture2D clone = Util.rescaleIcon(original);
      mIcons[(int)gender, (int)age] = clone;
      if(clone != original)
      {
        mCreatedTextures.Add(clone);
      }
    }

    /// <summary>
    /// Two slots per age. Age 1 with gender 0 gives 2; age 2 with gender 1 gives 5.
    /// </summary>
    public int getModelIndex(Age age, Gender gender)
    {
      return (int)age * 2 + (int)gender;
    }
    
    /// <summary>
    /// Throws for an unknown outfit name instead of returning null.
    /// </summary>
    public GameObject getModel(Age age, Gender gender, string outfitName)
    {
      GameObject[] outfit;
      if(!mOutfitModels.TryGetValue(outfitName, out outfit))
      {
        throw new Exception("Could not find outfit: " + outfitName);
      }
      return outfit[getModelIndex(age, gender)];
    }

    /// <summary>
    /// index must be between 0 and getHeadCount(...) - 1, otherwise the array access throws.
    /// </summary>
    public GameObject getHead(SuperEra superEra, Age age, Gender gender, int index)
    {
      return mHeadModels[(int)superEra, (int)age, (int)gender][index];
    }
    
    public int getHeadCount(SuperEra superEra, Age age, Gender gender)
    {
      return mHeadModels[(int)superEra, (int)age, (int)gender].Length;
    }

    public override int getLayer()
    {
      return GameConstants.HumansLayerIndex;
    }

    public Texture2D getIcon(Gender gender, Age age)
    {
      return mIcons[(int)gender, (int)age];
    }

    public SlotDefinition[] getChildSlots()
    {
      return mState.ChildSlots;
    }
    
    public SlotDefinition[] getOldSlots()
    {
      return mState.OldSlots;
    }

    public Color32[] getSkinColors()
    {
      return mState.SkinColors;
    }

    public Color32[] getHairColors()
    {
      return mState.HairColors;
    }

    public Color32[] getHairOldColors()
    {
      return mState.HairOldColors;
    }

    /// <summary>
    /// Every super era other than MetalAge receives the stone age colors.
    /// </summary>
    public OutfitColorSet getOutfitColorSet(SuperEra superEra)
    {
      if(superEra == SuperEra.MetalAge)
      {
        return mState.MetalAgeColors;
      }
      return mState.StoneAgeColors;
    }

    public override SelectionMode getSelectionMode()
    {
      return SelectionMode.Tinted;
    }
  }
}
