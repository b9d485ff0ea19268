/*
 * Puts the game into a primal vision view. A post effect fades in, and once it is fully in, the
 * renderers of animals, mines, resources, transports, residents, raiders, mineral deposits, work
 * areas, bank markers and tree models get flat coloured materials. toggle flips mEnabled and calls
 * enable or disable, and update then moves mTransition toward 1 or 0 and pushes it into the
 * post-effect material. Every swapped renderer's original shared materials are recorded in
 * mMaterials, and tree material instances in mTreeMaterials, so restoreMaterials can put the
 * originals back and destroy the instances.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
  public class PrimalVisionManager : TransientSingleton<PrimalVisionManager>
  {
    /// <summary>
    /// Byte alpha out of 255, applied to tree colours and to deposits that have no primal vision
    /// texture.
    /// </summary>
    private const byte ColorAlpha = 150;
    /// <summary>
    /// Set as ShaderId.CullDistance on every swapped material or property block.
    /// </summary>
    private const float CullDistance = 200.0f;
    /// <summary>
    /// mTransition moves by timeStep * 2 per update, so a full fade spans 0.5 in timeStep units.
    /// For example, a timeStep of 0.1 needs five updates to go from 0 to 1.
    /// </summary>
    private const float TransitionSpeed = 2.0f;

    /// <summary>
    /// Parent of the bank selection objects created when the fade-in ends. Destroying it in disable
    /// also removes those children.
    /// </summary>
    private GameObject mExtraObject;

    /// <summary>
    /// The post-effect copy whose ShaderId.Transition float follows mTransition.
    /// </summary>
    private Material mPostEffectMaterial;
    /// <summary>
    /// Shared by every renderer swapped through swapMaterial and by the first renderer of each work
    /// area. Each renderer's colour, cull distance and albedo come from its own property block
    /// instead.
    /// </summary>
    private Material mEntititesMaterial;
    private Material mTreesMaterial;
    /// <summary>
    /// Shared by all work-area renderers after the first.
    /// </summary>
    private Material mWorkAreasMaterial;

    /// <summary>
    /// Each swapped renderer paired with the shared material array it had before the swap, in swap
    /// order. restoreMaterials reassigns these arrays.
    /// </summary>
    private List<KeyValuePair<Renderer, Material[]>> mMaterials = new List<KeyValuePair<Renderer, Material[]>>();
    /// <summary>
    /// One instance per tree material slot, created during swapping. restoreMaterials destroys
    /// them.
    /// </summary>
    private List<Material> mTreeMaterials = new List<Material>();

    /// <summary>
    /// 0 is the normal view and 1 is full primal vision. Values in between mean a fade is running.
    /// </summary>
    private float mTransition = 0.0f;
    /// <summary>
    /// The state the fade moves toward. update follows it.
    /// </summary>
    private bool mEnabled = false;

    /// <summary>
    /// Object.Instantiate gives this manager its own material copies, so setting their properties
    /// leaves the GlobalResources materials unchanged. The global PrimalVisionMode shader value
    /// starts at 0.
    /// </summary>
    public PrimalVisionManager()
    {
      mPostEffectMaterial = Object.Instantiate(GlobalResources.getMaterial(GlobalMaterial.PrimalVisionPostEffect));
      mEntititesMaterial = Object.Instantiate(GlobalResources.getMaterial(GlobalMaterial.PrimalVisionEntities));
      mTreesMaterial = Object.Instantiate(GlobalResources.getMaterial(GlobalMaterial.PrimalVisionTrees));
      mWorkAreasMaterial = Object.Instantiate(GlobalResources.getMaterial(GlobalMaterial.PrimalVisionWorkAreas));

      Shader.SetGlobalFloat(ShaderId.PrimalVisionMode, 0.0f);
    }

    /// <summary>
    /// If the mode is on, disable runs first, so materials are restored and time, music and audio
    /// snapshot are reset before the material copies are destroyed.
    /// </summary>
    public override void destroy()
    {
      if (mEnabled)
      {
        disable();
      }

      base.destroy();

      Object.Destroy(mTreesMaterial);
      Object.Destroy(mWorkAreasMaterial);
      Object.Destroy(mPostEffectMaterial);
      Object.Destroy(mEntititesMaterial);
    }

    /// <summary>
    /// Only the enabled flag is written. Transition progress and the swapped material state are not
    /// saved.
    /// </summary>
    public void serialize(Serializer serializer, SerializerState serializerState)
    {
      serializer.serialize(mEnabled, serializerState);
    }

    public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
      deserializer.deserialize(mEnabled, deserializerState);
    }

    public void toggle()
    {
      GameGuiManager.CurrentInstance.requestRefresh();

      // A toggle is ignored while a fade is running, so enable and disable never interleave. The
      // GUI refresh is still requested either way.
      if (mTransition == 0.0f || mTransition == 1.0f)
      {
        if (mEnabled)
        {
          // On turning off, materials are restored at once, while the post effect keeps fading out
          // over the following updates.
          disable();
          mEnabled = false;
        }
        else
        {
          enable();
          mEnabled = true;
        }
      }
    }

    public bool isEnabled()
    {
      return mEnabled;
    }

    public bool isTransitioning()
    {
      // True only strictly between 0 and 1, so both resting states count as not transitioning.
      return mTransition > 0.0f && mTransition < 1.0f;
    }

    public void update(float timeStep)
    {
      if (mEnabled == true)
      {
        // Example: from 0.9 with timeStep 0.1, 0.9 + 0.2 clamps to 1, so onTransitionDone runs on
        // that same update. It runs only once, because later updates skip this branch at 1.
        if (mTransition < 1.0f)
        {
          setTransition(Mathf.Clamp01(mTransition + timeStep * TransitionSpeed));

          if (mTransition == 1.0f)
          {
            onTransitionDone();
          }
        }
      }
      else if (mTransition > 0.0f)
      {
        setTransition(Mathf.Clamp01(mTransition - timeStep * TransitionSpeed));

        // The post effect attached in enable is removed only after the fade-out reaches exactly 0.
        if (mTransition == 0.0f)
        {
          PostEffectBehaviour.disable();
        }
      }
    }

    /// <summary>
    /// Material swapping waits until the fade-in completes. This sets the global mode flag and
    /// camera layer distances, swaps materials with the selection cleared and stored, and adds a
    /// marker per bank before restoring the selection.
    /// </summary>
    private void onTransitionDone()
    {
      mExtraObject = new GameObject();
      mExtraObject.name = "Primal Vision";

      Shader.SetGlobalFloat(ShaderId.PrimalVisionMode, 1.0f);

      GameCamera.CurrentInstance.setPrimalVisionLayerDistances();
      Selection.CurrentInstance.clearAndStore();

      swapAllMaterials();

      BankManager bankManager = BankManager.CurrentInstance;

      for (int i = bankManager.getBankCount(), j = 0; j < i; ++j)
      {
        // Each bank gets a green selection object on the animals layer under mExtraObject, and
        // that object is recoloured with ResourceColor. Its renderers are recorded in mMaterials
        // like any other.
        GameObject bankObject = bankManager.getBank(j).createSelectionObject(Constants.ColorGreen, "Primal Vision Bank");
        bankObject.layer = GameConstants.AnimalsLayerIndex;
        bankObject.transform.SetParent(mExtraObject.transform, false);

        swapMaterial(bankObject, GuiSettings.Instance.ResourceColor, null);
      }

      Selection.CurrentInstance.restore();
    }

    public void setTransition(float transition)
    {
      mTransition = transition;
      mPostEffectMaterial.SetFloat(ShaderId.Transition, mTransition);
    }

    /// <summary>
    /// Pauses the music, plays the enable sound, fake-pauses time when the game mode allows
    /// pausing, and attaches the post effect at transition 0. The audio moves to the primal vision
    /// snapshot over 0.5 seconds. Materials are swapped later, by update.
    /// </summary>
    private void enable()
    {
      MusicPlayer.Instance.pause();
      SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.PrimalVisionEnable, AudioFlags.None);

      if (GameModeManager.CurrentInstance.getCurrentGameMode().isPauseAllowed() == true)
      {
        TimeManager.CurrentInstance.fakePause();
      }

      PostEffectBehaviour.enable(mPostEffectMaterial);
      setTransition(0.0f);

      AudioSetup.Instance.PrimalVisionSnapshot.TransitionTo(0.5f);
    }

    /// <summary>
    /// Reverses enable and onTransitionDone: sets the mode flag to 0, resumes music, restores
    /// materials, unpauses if pausing is allowed, and returns to the default snapshot. It also
    /// destroys the bank markers and resets camera distances. The post effect stays until the fade
    /// reaches 0.
    /// </summary>
    private void disable()
    {
      Shader.SetGlobalFloat(ShaderId.PrimalVisionMode, 0.0f);
      MusicPlayer.Instance.unpause();
      SfxPlayer.Instance.play2D(AudioList<AudioListGameUi>.Instance.PrimalVisionDisable, AudioFlags.None);

      restoreMaterials();

      if (GameModeManager.CurrentInstance.getCurrentGameMode().isPauseAllowed() == true)
      {
        TimeManager.CurrentInstance.unpause();
      }

      AudioSetup.Instance.DefaultSnapshot.TransitionTo(0.5f);

      Object.Destroy(mExtraObject);

      GameCamera.CurrentInstance.setDefaultLayerDistances();
    }

    private void swapAllMaterials()
    {
      // Both records start empty, so restoreMaterials reverts only this round of swaps.
      mMaterials.Clear();
      mTreeMaterials.Clear();

      EntityManager entityManager = EntityManager.CurrentInstance;
      // Wild animals take a colour from their danger level. The one-argument overload skips
      // domestic and non-land entities, while player animals below all get ResourceColor.
      swapMaterials(entityManager.getTeamEntities(Team.Nature).getTypeEntities<Animal>());
      List<Entity> structures = entityManager.getTypeEntities<Structure>();

      if (structures != null)
      {
        for (int i = 0; i < structures.Count; ++i)
        {
          PhysicalEntity structure = structures[i] as PhysicalEntity;

          if (structure.hasAnyFlag(EntityFlags.Mine) == true)
          {
            swapMaterial(structure.getGameObject(), GuiSettings.Instance.ResourceColor, null);
          }
        }
      }

      swapMaterials(entityManager.getTypeEntities<Resource>(), GuiSettings.Instance.ResourceColor);
      swapMaterials(entityManager.getTeamEntities(Team.Player).getTypeEntities<Transport>(), GuiSettings.Instance.ResourceColor);
      swapMaterials(entityManager.getTeamEntities(Team.Player).getTypeEntities<Animal>(), GuiSettings.Instance.ResourceColor);
      swapMaterials(entityManager.getTypeEntities<Resident>(), GuiSettings.Instance.ResidentColor);
      swapMaterials(entityManager.getTypeEntities<Raider>(), getDangerColor(DangerLevel.VeryHigh));

      TerrainManager terrainManager = TerrainManager.CurrentInstance;

      for (int i = terrainManager.getMinableCount(), j = 0; j < i; ++j)
      {
        Minable minable = terrainManager.getMinable(j);

        // Stone deposits are left unchanged. Other deposits use their prototype's
        // PrimalVisionTexture with white colour. A textureIndex of -1, or a prototype without that
        // texture, falls back to the white texture tinted with the resource's primal vision colour
        // at alpha 150.
        if (minable != null && minable.getResourceType() != EntityTypeConstants.CurrentInstance.getStoneType())
        {
          ResourceType resourceType = minable.getResourceType();
          int textureIndex = minable.getDepositPrototypeIndex();
          Texture2D texture = null;
          Color32 color = Constants.ColorWhite;

          if (textureIndex >= 0)
          {
            texture = terrainManager.getDepositPrototype(textureIndex).PrimalVisionTexture;
          }

          if (texture == null)
          {
            texture = Texture2D.whiteTexture;
            color = resourceType.getPrimalVisionColor();
            color.a = ColorAlpha;
          }

          swapMaterial(minable.getGameObject(), color, texture);
        }
      }

      TaskManager taskManager = TaskManager.CurrentInstance;

      for (int i = taskManager.getWorkAreaCount(), j = 0; j < i; ++j)
      {
        WorkArea workArea = taskManager.getWorkArea(j);
        swapWorkAreaMaterial(workArea.getGameObject(), GuiSettings.Instance.WorkAreaColor, GuiSettings.Instance.WorkAreaSecondaryColor);
      }

      // Each tree prototype's model is recoloured when its primary mode is Collection or
      // Harvesting, or when its secondary mode is Collection and the first secondary resource has
      // the Food flag. The Harvesting check is reached only when the secondary mode is not
      // Collection.
      for (int i = terrainManager.getTreePrototypeCount(), j = 0; j < i; ++j)
      {
        TreePrototypeParameters prototypeParameters = terrainManager.getTreePrototype(j);
        GameObject treeGameObject = terrainManager.getTreeModel(j).getModel();
        ProductionMode productionMode = prototypeParameters.GameplayParameters.ProductionMode;

        if (productionMode == ProductionMode.Collection)
        {
          swapTreeMaterial(treeGameObject, GuiSettings.Instance.TreeColor);
        }
        else if (prototypeParameters.SecondaryGameplayParameters.ProductionMode == ProductionMode.Collection)
        {
          // Only the first produced secondary resource decides the food check.
          EntityAmounts secondaryResources = new EntityAmounts(prototypeParameters.SecondaryGameplayParameters.ProducedResources);

          if (secondaryResources.getEntry(0).getResourceType().hasAnyFlag(EntityFlags.Food))
          {
            swapTreeMaterial(treeGameObject, GuiSettings.Instance.TreeColor);
          }
        }
        else if (productionMode == ProductionMode.Harvesting)
        {
          swapTreeMaterial(treeGameObject, GuiSettings.Instance.TreeColor);
        }
      }
    }

    /// <summary>
    /// Colours land entities that are not domestic by their danger level. A null list does nothing.
    /// </summary>
    private void swapMaterials(List<Entity> entities)
    {
      if (entities != null)
      {
        for (int i = entities.Count, j = 0; j < i; ++j)
        {
          PhysicalEntity entity = entities[j] as PhysicalEntity;

          if (entity.hasAnyFlag(EntityFlags.Domestic) == false && entity.getEnvironmentType() == EnvironmentType.Land)
          {
            swapMaterial(entity.getGameObject(), getDangerColor(entity.getDangerLevel()), null);
          }
        }
      }
    }

    /// <summary>
    /// Same as the overload above, but with one fixed colour and no domestic check. Only land
    /// entities are swapped.
    /// </summary>
    private void swapMaterials(List<Entity> entities, Color color)
    {
      if (entities != null)
      {
        for (int i = entities.Count, j = 0; j < i; ++j)
        {
          PhysicalEntity entity = entities[j] as PhysicalEntity;

          if (entity.getEnvironmentType() == EnvironmentType.Land)
          {
            swapMaterial(entity.getGameObject(), color, null);
          }
        }
      }
    }

    /// <summary>
    /// Renderers on the billboard markers layer are left alone. Every other renderer under obj is
    /// recorded with its original materials, then given mEntititesMaterial plus a property block
    /// holding the colour, cull distance and albedo.
    /// </summary>
    private void swapMaterial(GameObject obj, Color32 color, Texture2D replacementTexture)
    {
      if (obj != null)
      {
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();

        foreach (Renderer renderer in renderers)
        {
          if (renderer.gameObject.layer == GameConstants.BillboardMarkersLayerIndex)
          {
            continue;
          }

          mMaterials.Add(new KeyValuePair<Renderer, Material[]>(renderer, renderer.sharedMaterials));

          // The original main texture must be read before the material is replaced. After the
          // replacement, sharedMaterial is mEntititesMaterial.
          Texture originalTexture = renderer.sharedMaterial != null ? renderer.sharedMaterial.mainTexture : null;

          renderer.sharedMaterial = mEntititesMaterial;

          MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
          materialPropertyBlock.SetColor(ShaderId.Color, color);
          materialPropertyBlock.SetFloat(ShaderId.CullDistance, CullDistance);

          // The albedo texture is taken from the original material, and a replacement texture
          // overrides it.
          if (renderer.sharedMaterial.HasProperty(ShaderId.Albedo))
          {
            Texture texture = replacementTexture != null ? (Texture)replacementTexture : originalTexture;

            // When there is neither a replacement nor an original texture, the block carries no
            // albedo.
            if (texture != null)
            {
              materialPropertyBlock.SetTexture(ShaderId.Albedo, texture);
            }
          }

          // Per-renderer values live in the block, so all these renderers share one material
          // instance without changing it.
          renderer.SetPropertyBlock(materialPropertyBlock);
        }
      }
    }

    /// <summary>
    /// Unlike swapMaterial, no layer is skipped and the albedo is taken only if the original
    /// material has that property. The first renderer from GetComponentsInChildren gets
    /// mEntititesMaterial and the rest get mWorkAreasMaterial, with both colours set on every
    /// block.
    /// </summary>
    private void swapWorkAreaMaterial(GameObject obj, Color32 primaryColor, Color32 secondaryColor)
    {
      if (obj != null)
      {
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();

        for (int i = 0; i < renderers.Length; ++i)
        {
          Renderer renderer = renderers[i];

          Texture texture = null;

          if (renderer.sharedMaterial.HasProperty(ShaderId.Albedo))
          {
            texture = renderer.sharedMaterial.mainTexture;
          }

          mMaterials.Add(new KeyValuePair<Renderer, Material[]>(renderer, renderer.sharedMaterials));

          if (i == 0)
          {
            renderer.sharedMaterial = mEntititesMaterial;
          }
          else
          {
            renderer.sharedMaterial = mWorkAreasMaterial;
          }

          MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
          materialPropertyBlock.SetColor(ShaderId.Color, primaryColor);
          materialPropertyBlock.SetColor(ShaderId.SecondaryColor, secondaryColor);
          materialPropertyBlock.SetFloat(ShaderId.CullDistance, CullDistance);

          if (texture != null)
          {
            materialPropertyBlock.SetTexture(ShaderId.Albedo, texture);
          }

          renderer.SetPropertyBlock(materialPropertyBlock);
        }
      }
    }

    private void swapTreeMaterial(GameObject obj, Color32 color)
    {
      if (obj != null)
      {
        // color is a struct copy, so setting its alpha does not affect the caller's value.
        color.a = ColorAlpha;

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();

        foreach (Renderer renderer in renderers)
        {
          int materialsCount = renderer.sharedMaterials.Length;
          mMaterials.Add(new KeyValuePair<Renderer, Material[]>(renderer, renderer.sharedMaterials));

          Material[] materials = new Material[materialsCount];

          for (int j = 0; j < materialsCount; ++j)
          {
            // Trees use a separate material instance for each slot instead of property blocks. A
            // renderer with 2 material slots adds 2 instances to mTreeMaterials, and each keeps
            // that slot's main texture.
            Material material = Object.Instantiate(mTreesMaterial);
            material.color = color;
            material.mainTexture = renderer.sharedMaterials[j].mainTexture;
            material.SetFloat(ShaderId.CullDistance, CullDistance);

            materials[j] = material;
            mTreeMaterials.Add(material);
          }

          renderer.sharedMaterials = materials;
        }
      }
    }

    /// <summary>
    /// The selection is stored and restored around this, as it is around swapping.
    /// </summary>
    private void restoreMaterials()
    {
      Selection.CurrentInstance.clearAndStore();

      for (int i = mMaterials.Count, j = 0; j < i; ++j)
      {
        Renderer renderer = mMaterials[j].Key;
        
        // Renderers destroyed since the swap compare equal to null in Unity and are skipped.
        if (renderer != null)
        {
          renderer.sharedMaterials = mMaterials[j].Value;
          // Clearing the block removes the colour, cull distance and albedo overrides set during
          // swapping.
          renderer.SetPropertyBlock(null);
        }
      }

      for (int i = 0; i < mTreeMaterials.Count; ++i)
      {
        Object.Destroy(mTreeMaterials[i]);
      }

      mMaterials.Clear();
      mTreeMaterials.Clear();

      Selection.CurrentInstance.restore();
    }

    /// <summary>
    /// Indexes EntityDangerColors by the enum's integer value, so the array needs an entry for each
    /// level passed in.
    /// </summary>
    private Color getDangerColor(DangerLevel dangerLevel)
    {
      return GuiSettings.Instance.EntityDangerColors[(int)dangerLevel];
    }
  }
}
