/*
 * Loads every entity type definition named in a path list, creates each one by reflection from its
 * XML root element name, then adds a PlantType for each cultivable terrain tree prototype. Once
 * every type is present, it calls init with each type's position in the master list. The master
 * list and a grouping keyed by exact runtime type back the lookups, most of which scan linearly.
 * Flag queries are cached lazily in a separate dictionary. load must run before any lookup,
 * because the grouping dictionary stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
  public class EntityTypeManager : TransientSingleton<EntityTypeManager>
  {
    /// <summary>
    /// Created in the constructor, handed out by getModelParent, and destroyed in destroy.
    /// </summary>
    private GameObject mModelParent;

    public const string EntityTypeListPath = "EntityTypes/entity_type_list";

    /// <summary>
    /// Stays null until load, which is what isLoaded tests. A type's index in this list is the
    /// value passed to its init.
    /// </summary>
    private List<EntityType> mEntityTypes;

    /// <summary>
    /// Keyed by GetType(), not by base classes. getTypeEntities&lt;BuildableType&gt;() therefore
    /// holds only instances whose concrete class is BuildableType, while findAllOfType&lt;T&gt;
    /// uses "is" and also includes subclasses.
    /// </summary>
    private Dictionary<Type, List<EntityType>> mEntityTypesByType;
    /// <summary>
    /// Caches getFlaggedEntityTypes results under the flag value cast to long. load replaces it, so
    /// results computed before a reload are discarded.
    /// </summary>
    private Dictionary<long, List<EntityType>> mEntityTypesByFlags = new Dictionary<long, List<EntityType>>();
    
    
    public EntityTypeManager()
    {
      mModelParent = new GameObject();
      mModelParent.name = "EntityTypeModels";
    }

    public bool isLoaded()
    {
      return mEntityTypes != null;
    }

    /// <summary>
    /// Runs base.destroy, then each type's destroy, then nulls the list so isLoaded reports false,
    /// and finally destroys the model parent.
    /// </summary>
    public override void destroy()
    {
      base.destroy();
      if(mEntityTypes != null)
      {
        for(int i = 0; i < mEntityTypes.Count; ++i)
        {
          mEntityTypes[i].destroy();
        }
      }
      mEntityTypes = null;
      GameObject.Destroy(mModelParent);
    }

    public void load()
    {
      // The returned entries are relative paths, which are expanded below into full definition
      // paths under the list's folder.
      List<string> filenames = Deserializer.getPathList(EntityTypeListPath);
      mEntityTypes = new List<EntityType>();
      mEntityTypesByType = new Dictionary<Type, List<EntityType>>();
      mEntityTypesByFlags = new Dictionary<long, List<EntityType>>();
      string folder = Util.getFolderPath(EntityTypeListPath);
      for(int i = 0; i < filenames.Count; ++i)
      {
        string path = filenames[i];
        // Takes the text after the last '/', or the whole entry when there is none, because
        // LastIndexOf returns -1. For an entry "A/Bc", filename is "Bc" and path becomes folder +
        // "/A/Bc/" + camelCaseToLowerCase("Bc").
        string filename = path.Substring(path.LastIndexOf('/') + 1);
        path = folder + "/" + path + "/" + Util.camelCaseToLowerCase(filename);
        EntityType entityType = createEntityType(path);
        // A null from createEntityType, meaning no document element, aborts the whole load with an
        // exception. Types added before the failure stay in the lists.
        if (entityType != null)
        {
          // Each type loads its own data from the same path before it is registered in both
          // collections.
          entityType.load(path);
          mEntityTypes.Add(entityType);
          addToTypeList(entityType);
        }
        else
        {
          throw new Exception("Could not create entity type: " + path);
        }
      }
      // CurrentInstance is dereferenced without a check, so a terrain manager must exist when load
      // runs. Each cultivable prototype becomes a PlantType that carries its prototype index i.
      TerrainManager terrainManager = TerrainManager.CurrentInstance;
      int treeCount = terrainManager.getTreePrototypeCount();
      for (int i = 0; i < treeCount; ++i)
      {
        TreePrototypeParameters treePrototype = terrainManager.getTreePrototype(i);
        if (treePrototype.CultivationParameters.CanBeCultivated)
        {
          PlantType plant = new PlantType(PlantType.getPlantEntityTypeName(treePrototype), i);
          mEntityTypes.Add(plant);
          addToTypeList(plant);
        }
      }
      // init runs only after file types and plants are all registered, so each type receives its
      // final list position. File types come first in path-list order, followed by plants.
      for(int i = 0; i < mEntityTypes.Count; ++i)
      { 
        mEntityTypes[i].init(i);
      }
      Debug.Log("Loaded " + mEntityTypes.Count + " entity types");
    }

    /// <summary>
    /// Creates the group for a runtime type the first time it is seen. Calling this outside load
    /// adds to the grouping but not to mEntityTypes.
    /// </summary>
    public void addToTypeList(EntityType entityType)
    {
      List<EntityType> list;
      if(!mEntityTypesByType.TryGetValue(entityType.GetType(), out list))
      {
        list = new List<EntityType>();
        mEntityTypesByType[entityType.GetType()] = list;
      }
      list.Add(entityType);
    }

    /// <summary>
    /// Linear scan using ordinal string equality. Returns the first match in load order, or null if
    /// none matches.
    /// </summary>
    public EntityType findById(string id)
    {
      for(int i = 0; i < mEntityTypes.Count; ++i)
      {
        if(mEntityTypes[i].getId() == id)
        {
          return mEntityTypes[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Searches only the group for exact type T and returns null when that group does not exist. An
    /// instance of a subclass of T is not found here.
    /// </summary>
    public T findById<T>(string id)
      where T: EntityType
    {
      List<EntityType> types = getTypeEntities<T>();
      if(types != null)
      {
        for (int i = 0; i < types.Count; ++i)
        {
          if (types[i].getId() == id)
          {
            return (T)types[i];
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Substring match that returns the first type in load order whose id contains the text. A
    /// short fragment can therefore match an unintended earlier type.
    /// </summary>
    public EntityType findByIdPartial(string id)
    {
      List<EntityType> types = mEntityTypes;
      if(types != null)
      {
        for(int i = 0; i < types.Count; ++i)
        {
          if(mEntityTypes[i].getId().Contains(id))
          {
            return types[i];
          }
        }
      }
      return null;
    }
    
    public T findByIdPartial<T>(string id) where T : EntityType
    {
      List<EntityType> types = getTypeEntities<T>();
      if(types != null)
      {
        for(int i = 0; i < types.Count; ++i)
        {
          if(types[i].getId().Contains(id))
          {
            return (T)types[i];
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the first-loaded instance of exact type T, or null when there is none.
    /// </summary>
    public T findAnyOfType<T>() where T : EntityType
    {
      List<EntityType> types = getTypeEntities<T>();
      if (types != null && types.Count > 0)
      {
        return (T)types[0];
      }
      return null;
    }

    /// <summary>
    /// The root element name is converted by lowerCaseToCamelCase and prefixed with the namespace.
    /// An unknown name throws. Activator.CreateInstance needs a public parameterless constructor,
    /// so a class with only parameterized constructors, such as MinableEntityType, cannot be
    /// created this way.
    /// </summary>
    public static EntityType createEntityType(string path)
    {
      XmlElement element = Deserializer.getDocumentElement(path);
      if (element != null)
      {
        string typename = Util.lowerCaseToCamelCase(element.Name);
        Type type = Type.GetType("DawnOfMan." + typename);
        if (type == null)
        {
          throw new Exception("Could not find entity type: " + typename);
        }
        EntityType entityType = (EntityType)Activator.CreateInstance(type);
        return entityType;
      }
      return null;
    }

    /// <summary>
    /// Returns each type whose requirements include techType, once and in load order.
    /// </summary>
    public EntityType[] findDependentEntitites(TechType techType)
    {
      List<EntityType> list = new List<EntityType>();
      for(int i = 0; i < mEntityTypes.Count; ++i)
      {
        if(mEntityTypes[i].hasRequirement(techType) && !list.Contains(mEntityTypes[i]))
        {
          list.Add(mEntityTypes[i]);
        }
      }
      return list.ToArray();
    }
    
    /// <summary>
    /// Collects the domesticated variant of each animal whose domestication tech is techType, not
    /// the wild animal itself.
    /// </summary>
    public AnimalType[] findDomesticatedAnimals(TechType techType)
    {
      List<AnimalType> list = new List<AnimalType>();
      List<EntityType> types = getTypeEntities<AnimalType>();
      for(int i = 0; i < types.Count; ++i)
      {
        AnimalType animalType = (AnimalType)types[i];
        TechType tech = animalType.getDomesticationTech();
        if(tech == techType)
        {
          list.Add(animalType.getDomesticatedVariant());
        }
      }
      return list.ToArray();
    }

    /// <summary>
    /// Reverse of getDomesticatedVariant. Returns the first animal, including subclasses, whose
    /// variant is the given type.
    /// </summary>
    public AnimalType findWildVariant(AnimalType animalType)
    {
      for(int i = 0; i < mEntityTypes.Count; ++i)
      {
        AnimalType at = mEntityTypes[i] as AnimalType;
        if(at != null && at.getDomesticatedVariant() == animalType)
        {
          return at;
        }
      }
      return null;
    }

    /// <summary>
    /// Checks only each recipe's first output entry, and returns the first recipe in load order
    /// whose primary output matches.
    /// </summary>
    public Recipe findRecipeForEntityType(EntityType entityType)
    {
      List<EntityType> list = getTypeEntities<Recipe>();
      for (int i = 0; i < list.Count; ++i)
      {
        Recipe recipe = (Recipe)list[i];
        if(recipe.getOutputs().getEntry(0).getEntityType() == entityType)
        {
          return recipe;
        }
      }
      return null;
    }

    public GameObject getModelParent()
    {
      return mModelParent;
    }

    /// <summary>
    /// Both era bounds are inclusive: a resource qualifies when minTradeEra &lt;= era &lt;=
    /// maxTradeEra and it has any of the given flags.
    /// </summary>
    public List<ResourceType> findEraTagged(Era era, EntityFlags flag)
    {
      List<ResourceType> list = new List<ResourceType>();
      List<EntityType> types = getTypeEntities<ResourceType>();
      for (int i=0; i < types.Count; i++)
      {
        ResourceType letter = (ResourceType)types[i];
        if (letter.hasAnyFlag(flag))
        {
            if(letter.getMinTradeEra() <= era && letter.getMaxTradeEra() >= era) {
              list.Add(letter);
            }
        }
      }

      return list;
    }

    /// <summary>
    /// Returns an empty list rather than null when no type of exact class T was loaded.
    /// </summary>
    public List<T> findTagged<T>(EntityFlags flags) where T : EntityType
    {
      List<T> list = new List<T>();
      List<EntityType> types = getTypeEntities<T>();
      if (types == null)
      {
        return list;
      }
      for (int i = 0; i < types.Count; i++)
      {
        T letter = (T)types[i];
        if (letter.hasAnyFlag(flags))
        {
          if (letter != null && letter.hasAnyFlag(flags))
          {
            list.Add(letter);
          }
        }
      }

      return list;
    }
    
    /// <summary>
    /// Selects resources whose subcategory equals the argument, in load order.
    /// </summary>
    public List<ResourceType> findSubCategoryResources(SubCategory subCategory)
    {
      List<ResourceType> list = new List<ResourceType>(8);
      List<EntityType> types = getTypeEntities<ResourceType>();
      foreach (ResourceType t in types)
      {
        if (t != null && t.getSubCategory() == subCategory && t != null)
        {
          list.Add(t);
        }
      }

      return list;
    }
    
    public List<ResourceType> findEraWithAttribute(Era era, ResourceAttribute attribute, int attributeValue)
    {
      List<ResourceType> list = new List<ResourceType>();
      List<EntityType> types = getTypeEntities<ResourceType>();
      foreach (ResourceType resourceType in types)
      {
        int att = resourceType.getAttribute(attribute);
        // int.MaxValue is a sentinel meaning any positive value. With attributeValue 3, only att
        // == 3 matches. With int.MaxValue, att 1 or 5 matches and att 0 does not.
        bool attributeMatches = attributeValue == int.MaxValue ? att > 0 : att == attributeValue;

        if (attributeMatches && 
            resourceType.getMinTradeEra() <= era && 
            resourceType.getMaxTradeEra() >= era)
        {
          list.Add(resourceType);
        }
      }

      return list;
    }
    
    /// <summary>
    /// Compares only the primary attribute, using the same inclusive era window.
    /// </summary>
    public List<ResourceType> findEraWithPrimaryAttribute(Era era, ResourceAttribute attribute)
    {
      List<ResourceType> list = new List<ResourceType>();
      List<EntityType> types = getTypeEntities<ResourceType>();
      foreach (ResourceType resourceType in types)
      {
        if (resourceType.getPrimaryAttribute() == attribute && 
            resourceType.getMinTradeEra() <= era && 
            resourceType.getMaxTradeEra() >= era)
        {
          list.Add(resourceType);
        }
      }

      return list;
    }

    /// <summary>
    /// Gathers every output of every recipe that consumes entityType. Results are deduplicated and
    /// ordered by recipe, then by entry.
    /// </summary>
    public List<EntityType> findCraftedEntites(EntityType entityType)
    {
      List<EntityType> list = new List<EntityType>();
      for (int i = 0; i < mEntityTypes.Count; ++i)
      {
        Recipe recipe = mEntityTypes[i] as Recipe;
        if (recipe != null && recipe.getInputs().contains(entityType))
        {
          EntityAmounts outputs = recipe.getOutputs();
          for(int j = 0; j < outputs.getEntryCount(); ++j)
          {
            EntityType et = outputs.getEntry(j).getEntityType();
            if(!list.Contains(et))
            {
              list.Add(et);
            }
          }
        }
      }
      return list;
    }

    /// <summary>
    /// The reverse query: gathers the inputs of every recipe that produces entityType,
    /// deduplicated.
    /// </summary>
    public List<EntityType> findCraftedFromEntites(EntityType entityType)
    {
      List<EntityType> list = new List<EntityType>();
      for (int i = 0; i < mEntityTypes.Count; ++i)
      {
        Recipe recipe = mEntityTypes[i] as Recipe;
        if (recipe != null && recipe.getOutputs().contains(entityType))
        {
          EntityAmounts inputs = recipe.getInputs();
          for(int j = 0; j < inputs.getEntryCount(); ++j)
          {
            EntityType et = inputs.getEntry(j).getEntityType();
            if(!list.Contains(et))
            {
              list.Add(et);
            }
          }
        }
      }
      return list;
    }

    public List<EntityType> findProducers(EntityType entityType)
    {
      List<EntityType> producers = new List<EntityType>();
      for (int i = 0; i < mEntityTypes.Count; ++i)
      {
        AnimalType animalType = mEntityTypes[i] as AnimalType;
        if(animalType != null)
        {
          EntityAmounts ea = animalType.getRecurrentProduction();
          // Only the first recurrent production entry is checked. The object casts force a
          // reference comparison regardless of any == operator defined on these types.
          if(ea != null && (object)ea.getEntry(0).getResourceType() == (object)entityType)
          {
            producers.Add(animalType);
          }
        }
      }
      return producers;
    }
    
    /// <summary>
    /// Despite the local name, the list holds every output of the structure's recipes,
    /// deduplicated. A structure with no recipes yields an empty list.
    /// </summary>
    public List<EntityType> findProducedResources(StructureType structureType)
    {
      List<EntityType> producers = new List<EntityType>();
      EntityTypeRef<Recipe>[] recs = structureType.getRecipes();
      if(recs != null)
      {
        for(int i = 0; i < recs.Length; ++i)
        {
          Recipe recipe = recs[i].Value;
          for(int j = 0; j < recipe.getOutputs().getEntryCount(); ++j)
          {
            EntityType producer = recipe.getOutputs().getEntry(j).getEntityType();
            if(!producers.Contains(producer))
            {
              producers.Add(producer);
            }
          }
        }
      }
      return producers;
    }

    /// <summary>
    /// Same walk as findProducedResources, but it collects recipe inputs instead of outputs.
    /// </summary>
    public List<EntityType> findInputResources(StructureType structureType)
    {
      List<EntityType> producers = new List<EntityType>();
      EntityTypeRef<Recipe>[] recs = structureType.getRecipes();
      if(recs != null)
      {
        for(int i = 0; i < recs.Length; ++i)
        {
          Recipe recipe = recs[i].Value;
          for(int j = 0; j < recipe.getInputs().getEntryCount(); ++j)
          {
            EntityType producer = recipe.getInputs().getEntry(j).getEntityType();
            if(!producers.Contains(producer))
            {
              producers.Add(producer);
            }
          }
        }
      }
      return producers;
    }

    /// <summary>
    /// Returns each buildable whose costs include entityType, in load order.
    /// </summary>
    public List<EntityType> findBuiltEntites(EntityType entityType)
    {
      List<EntityType> list = new List<EntityType>();
      for (int i = 0; i < mEntityTypes.Count; ++i)
      {
        BuildableType buildable = mEntityTypes[i] as BuildableType;
        if (buildable != null && buildable.getCosts().contains(entityType))
        {
          list.Add((EntityType)buildable);
        }
      }
      return list;
    }
    /// <summary>
    /// Returns the manager's own list, not a copy, so a caller that changes it changes later
    /// lookups. Returns null when no type of exact class T exists.
    /// </summary>
    public List<EntityType> getTypeEntities<T>()
    {
      List<EntityType> types = null;
      if (!mEntityTypesByType.TryGetValue(typeof(T), out types))
      {
        return null;
      }

      return types;
    }


    /// <summary>
    /// Builds a fresh list on each call with a full scan, and includes subclasses of T.
    /// </summary>
    public List<T> findAllOfType<T>() where T : EntityType
    {
      List<T> list = new List<T>();
      for(int i = 0; i < mEntityTypes.Count; ++i)
      {
        if(mEntityTypes[i] is T)
        {
          list.Add((T)mEntityTypes[i]);
        }
      }
      return list;
    }

    /// <summary>
    /// The live master list; changes made through it affect every lookup.
    /// </summary>
    public List<EntityType> getEntityTypes()
    {
      return mEntityTypes;
    }

    /// <summary>
    /// Returns the first tech of the given era that carries the EraTech flag, or null.
    /// </summary>
    public TechType findEraTech(Era era)
    {
      List<EntityType> list = getTypeEntities<TechType>();
      for(int i = 0; i < list.Count; ++i)
      {
        TechType tt = (TechType)list[i];
        if(tt.getEra() == era && tt.hasAnyFlag(EntityFlags.EraTech))
        {
          return tt;
        }
      }
      return null;
    }

    /// <summary>
    /// hasAnyFlag matches when any of the given bits is set, so A|B returns types with A or with B.
    /// The same list instance is cached under that combined value and returned to every later
    /// caller until the next load.
    /// </summary>
    public List<EntityType> getFlaggedEntityTypes(EntityFlags entityFlags)
    {
      List<EntityType> entityTypes;
      if (mEntityTypesByFlags.TryGetValue((long) entityFlags, out entityTypes))
      {
        return entityTypes;
      }
      
      entityTypes = new List<EntityType>();
      for (int i = 0; i < mEntityTypes.Count; ++i)
      {
        if (mEntityTypes[i].hasAnyFlag(entityFlags))
        {
          entityTypes.Add(mEntityTypes[i]);
        }
      }
      mEntityTypesByFlags.Add((long)entityFlags, entityTypes);
      return entityTypes;
    }
  }
}
