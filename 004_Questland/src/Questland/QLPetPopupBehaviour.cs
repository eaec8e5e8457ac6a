/*
 * Shows the details of one pet: name, quality, a skills panel spawned on first use, and a pet
 * graphic rendered into a texture on a loaded background. Show stores the Config, and Setup fills
 * each part from its Pet. Graphics load asynchronously in two steps, the background first and then
 * the pet under _petTransform. They are kept between Shows while the pet's ID and evolve level
 * stay the same. The buttons open the upgrade and evolve popups for the pet, or swap it into the
 * current pet config.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using TMPro;
using UnityEngine;

namespace Questland
{
  public class QLPetPopupBehaviour : GenericPopupBehaviour
  {
    [SerializeField]
    private TextMeshProUGUI _txtPetName;
    [SerializeField]
    private TextMeshProUGUI _txtPetQuality;
    [Space]
    [Header("Visualization")]
    [SerializeField]
    private RectTransform _backgroundPrefabParent;
    [Space]
    [SerializeField]
    private QLPetSkillsPrefabBehaviour _skillsPrefab;
    [SerializeField]
    private RectTransform _skillParent;
    [SerializeField]
    private Transform _petTransform;
    private QLPetPopupBehaviour.Config _config;
    private QLPetSkillsPrefabBehaviour _petSkillsPrefab;
    private QLPetBackgroundBehaviour _backgroundGraphic;
    private UUIPetBahaviour _petGraphic;
    /// <summary>
    /// Key of the loaded graphics. The values 0 and -1 mean nothing is cached.
    /// </summary>
    private long _lastPetId;
    private int _lastPetEvolve;

    /// <summary>
    /// Instantiates the skills prefab under _skillParent on first read and reuses it afterwards.
    /// </summary>
    private QLPetSkillsPrefabBehaviour SkillsSpawnedPrefab
    {
      get
      {
        if (!(this._petSkillsPrefab != null))
          this._petSkillsPrefab = UnityEngine.Object.Instantiate<QLPetSkillsPrefabBehaviour>(this._skillsPrefab, this._skillParent, false);
        return this._petSkillsPrefab;
      }
    }

    private GearItem Pet
    {
      get
      {
        return this._config != null ? this._config.Pet : null;
      }
    }

    public override TweenBase Show(object parameter)
    {
      this._config = parameter as QLPetPopupBehaviour.Config;
      if (this._config == null)
        GLog.Warning("Given pet popup config is null");
      this.Setup();
      return base.Show(parameter);
    }

    private void Setup()
    {
      this.SetupPetName();
      this.SetupSkills();
      this.SetupPetQuality();
      this.SetupPetGraphics();
    }

    private void SetupPetGraphics()
    {
      // Graphics are reused only when a pet graphic actually loaded and both ID and evolve level
      // match. A failed load leaves _petGraphic null, so the next Show tries again.
      if (this._petGraphic != null && this.Pet != null && this.Pet.ID == this._lastPetId && this.Pet.PetEvolveLevel == this._lastPetEvolve)
        return;
      // Resets the key before destroying, so a load that stops partway is never treated as cached.
      this._lastPetId = 0L;
      this._lastPetEvolve = -1;
      this.DestroyBothPetGraphics();
      if (this.Pet == null)
        return;
      this._lastPetId = this.Pet.ID;
      this._lastPetEvolve = this.Pet.PetEvolveLevel;
      this.SetupPetBackgroundGraphic(backgroundBehaviour =>
      {
        // The popup may be destroyed while loading, and Unity's overloaded == makes this null
        // check catch that case.
        if (this == null || this.Destroyed())
          return;
        if (backgroundBehaviour == null)
          return;
        ResourceLoader.LoadPetGraphic(this.Pet, this._petTransform, petBehaviour =>
        {
          if (this == null || this.Destroyed())
          {
            // The popup is gone, so the pet object it would have owned is destroyed here.
            if (petBehaviour != null)
              UnityEngine.Object.Destroy(petBehaviour.gameObject);
            return;
          }
          if (petBehaviour == null)
          {
            this._petGraphic = null;
            // Without a pet graphic, the background is hidden.
            backgroundBehaviour.gameObject.Deactivate();
          }
          else
          {
            backgroundBehaviour.gameObject.Activate();
            this._petGraphic = petBehaviour;
            backgroundBehaviour.SetRenderTexture(this._petGraphic.GetPetTexture());
            // The new renderers need the popup's depth applied so they sort with its canvas.
            this.SetupCanvasessortingOrder();
          }
        });
      });
    }

    private void SetupCanvasessortingOrder()
    {
      this.SetupRenderers();
      this.SetDepth(this.GetDepth());
    }

    private void DestroyBothPetGraphics()
    {
      if (this._petGraphic != null)
      {
        UnityEngine.Object.Destroy(this._petGraphic.gameObject);
        this._petGraphic = null;
      }
      if (!(this._backgroundGraphic != null))
        return;
      UnityEngine.Object.Destroy(this._backgroundGraphic.gameObject);
      this._backgroundGraphic = null;
    }

    private void SetupPetBackgroundGraphic(Action<QLPetBackgroundBehaviour> petPosition)
    {
      if (this.Pet == null)
      {
        GLog.Warning("If pet is null pet Background shouldn't be called");
        // Each branch of this method calls petPosition once, with null on failure. The pet load in
        // SetupPetGraphics therefore starts only after a background exists.
        petPosition(null);
      }
      else
        ResourceLoader.LoadPetBackgroundGraphic(this.Pet, this._backgroundPrefabParent, behaviour =>
        {
          if (this == null || this.Destroyed())
          {
            petPosition(null);
          }
          else
          {
            this._backgroundGraphic = behaviour;
            if (this._backgroundGraphic == null)
            {
              GLog.Warning("Given background pet behaviour is null");
              petPosition(null);
            }
            else
            {
              this._backgroundGraphic = behaviour;
              petPosition(behaviour);
            }
          }
        });
    }

    private void SetupPetQuality()
    {
      this._txtPetQuality.text = this.Pet == null ? string.Empty : this.Pet.GetPetQualityFormattedString();
    }

    private void SetupPetName()
    {
      this._txtPetName.text = this.Pet == null ? string.Empty : this.Pet.Name;
    }

    private void SetupSkills()
    {
      if (!(this.SkillsSpawnedPrefab != null))
        return;
      this.SkillsSpawnedPrefab.Setup(this.Pet);
    }

    public void OnClickUpgradeButton()
    {
      // Prevents a second copy of the popup from opening.
      if (PopupManager.Instance.IsPopupVisible(PopupType.PetSkillUpgrade))
        return;
      PopupManager.Instance.ShowPopup(PopupType.PetSkillUpgrade, this.Pet, null, null);
    }

    public void OnClickEvolveButton()
    {
      if (PopupManager.Instance.IsPopupVisible(PopupType.PetEvolve))
        return;
      PopupManager.Instance.ShowPopup(PopupType.PetEvolve, this.Pet, null, null);
    }

    public void OnClickEquip()
    {
      if (this.Pet == null)
        return;
      // Swaps this pet into the config stored in QLPetsInventoryBehaviour.CurrentPetConfig, then
      // closes the popup.
      GameMaster.Hero.PetConfigs.SwapPet(this.Pet, QLPetsInventoryBehaviour.CurrentPetConfig);
      this.CloseSelf();
    }

    public class Config
    {
      public GearItem Pet;
    }
  }
}
