/*
 * Shows a pet's skills in a popup positioned away from the user's finger, and closes it as soon as
 * the single touch ends. Show reads an optional Config and fills a lazily spawned skills prefab
 * with the pet. Update moves the container every frame and checks whether to close.
 */
using System;

using Tornelia.Stone;
using Tornelia.Stone.Extensions;

using UnityEngine;

namespace Questland
{
	public class QLPetSkillsPopupBehaviour : GenericPopupBehaviour
	{
		#region Fields

		/// <summary>
		/// Local y positions the container jumps between, depending on where the touch is.
		/// </summary>
		[SerializeField] private float _topLocation;
		[SerializeField] private float _bottomLocation;
		[SerializeField] private Transform _positionContainer;

		[Space]
		[SerializeField] private QLPetSkillsPrefabBehaviour _skillsPrefab;
		/// <summary>
		/// Fraction of screen height used as the threshold. Example: with height 1920 and 0.5, a
		/// touch with y above 960 puts the container at _bottomLocation.
		/// </summary>
		[SerializeField, Header("Changing position of the popup"),Range(0,1)] private float _screenCenterOffset = 0.5f;

		private QLPetSkillsPrefabBehaviour _petSkillsPrefab;

		private Config _config;


		/// <summary>
		/// Instantiates the prefab under the container on first access and returns the cached copy
		/// afterwards.
		/// </summary>
		private QLPetSkillsPrefabBehaviour SkillsSpawnedPrefab
		{
			get
			{
				if (null != _petSkillsPrefab)
				{
					return _petSkillsPrefab;
				}
				
				return _petSkillsPrefab = Instantiate(_skillsPrefab, _positionContainer, false);
			}
		}

		/// <summary>
		/// Null when Show received no Config.
		/// </summary>
		private GearItem Pet => null != _config ? _config.Pet : null;
		#endregion

		#region LifeCycle

		#region Inspector

		#endregion
		#endregion
		/// <summary>
		/// Without any touch the container keeps its last position.
		/// </summary>
		private void UpdatePosition()
		{
			if (!GestureRecognizer.IsAnyTouch())
			{
				return;
			}
			
			float touchYPos = GestureRecognizer.CurrentPosition().y;
			
			_positionContainer.transform.localPosition = touchYPos > (Screen.height * _screenCenterOffset)
				? new Vector3(0, _bottomLocation, 0)
				: new Vector3(0, _topLocation, 0);
		}
		
		/// <summary>
		/// A missing config counts as CloseOnUpdate being true, so a popup shown without parameters
		/// also closes when the touch ends.
		/// </summary>
		private void Update()
		{
			UpdatePosition();

			if ((_config == null || _config.CloseOnUpdate) && !GestureRecognizer.IsSingleTouch())
			{
				PopupManager.Instance.HidePopup(PopupType.PetSkillsHoldPopup);
			}
		}

		#region Public methods

		/// <summary>
		/// If the prefab cannot be spawned, the popup is still shown but closes itself after 0.1
		/// seconds.
		/// </summary>
		public override TweenBase Show(object parameter)
		{
			_config = parameter as Config;

			if (null == SkillsSpawnedPrefab)
			{
				GLog.Warning("Skills prefab is null");
				GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.1f, CloseSelf, this));
				return base.Show(parameter);
			}

			SkillsSpawnedPrefab.Setup(Pet);
			
			return base.Show(parameter);
		}


		#endregion

		#region Protected methods
		#endregion

		#region Private methods
		#endregion

		#region Event handlers
		#endregion

		#region Classes, enums, structs

		/// <summary>
		/// Passed as Show's parameter; any other object type leaves _config null.
		/// </summary>
		public class Config
		{
			public GearItem Pet;
			/// <summary>False keeps the popup open when the touch ends (the tutorial closes it itself).</summary>
			public bool CloseOnUpdate = true;
		}

		#endregion
	}
}
