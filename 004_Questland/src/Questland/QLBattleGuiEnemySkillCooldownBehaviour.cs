/*
 * One widget showing an enemy skill's icon and its remaining cooldown. Setup resolves the skill,
 * then loads the icon asynchronously and reuses it when the graphics id is unchanged. SetParent
 * moves the widget into a new place and tweens it there, and CompareTo orders widgets by their
 * last cooldown for sorting.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using Tornelia.Questland;

namespace Questland
{
	public class QLBattleGuiEnemySkillCooldownBehaviour : MonoBehaviour, IComparable<QLBattleGuiEnemySkillCooldownBehaviour>
	{
		#region Variables

		[SerializeField] private RawImage _skillIcon;
		[SerializeField] private TextMeshProUGUI _cooldownTxt;
		[SerializeField] private GameObject _attackIcon;
		
		private PetSkill _skill;
		private int _assetBundleID;
		/// <summary>
		/// Starting value lets the first Setup write the text, unless that cooldown is itself -10.
		/// </summary>
		private int _lastCooldown = -10;
		private Transform _currentParent;
		private TweenBase _moveTween;

		#endregion

		#region	Methods

		public void Setup(int skillID, int cooldown)
		{
			_skill = GameMaster.World.AbilitiySkills.GetSkill (skillID);
			if (_skill == null)
			{
				GLog.Warning ("Given ability skill is null for id", "Requested ability id: " + skillID);
			}

			SetupIcon();
			SetupCooldown (cooldown);
		}

		private void SetupCooldown(int cooldown)
		{
			if (_lastCooldown == cooldown)
			{
				return;
			}

			_lastCooldown = cooldown;
			// A cooldown of zero or less clears the number and shows the attack icon instead.
			_cooldownTxt.text = cooldown <= 0 ? string.Empty : _lastCooldown.ToString ();
			_attackIcon.ChangeActive(cooldown <= 0);
		}
		
		private void SetupIcon ()
		{
			if(_skill == null)
			{
				_skillIcon.gameObject.Deactivate ();
				return;
			}
			AssetBundleInfo icon = _skill.GetIconBundleInfo ();
			if (icon == null)
			{
				_assetBundleID = 0;
				_skillIcon.gameObject.Deactivate ();
				return;
			}
			// Same graphics id with a texture already present reuses it without loading.
			if (icon.GraphicsId == _assetBundleID && _skillIcon.texture != null)
			{
				_skillIcon.gameObject.Activate ();
				return;
			}
			// The id is stored before the load completes, so a second Setup for the same icon
			// during the load starts another load.
			_assetBundleID = icon.GraphicsId;
			
			ResourceLoader.LoadGameObjectOrTexture (icon, OnGraphicLoaded);
		}
		
		private void OnGraphicLoaded (GameObject prefab, Texture2D texture)
		{
			if (this == null || this.Destroyed ())
			{
				// note: this is true, when the unity object is not destroyed yet but marked to be
				GLog.Info ("Cancelling skill icon");
				if (_skillIcon != null)
				{
					_skillIcon.gameObject.Deactivate ();
				}
				return;
			}
			if (texture == null)
			{
				GLog.Warning ("Loaded skill icon is null");
				_skillIcon.gameObject.Deactivate ();
				return;
			}
			
			_skillIcon.texture = texture;
			_skillIcon.gameObject.Activate ();
		}

		public void SetParent (Transform parent)
		{
			// Any running move is cancelled even when the parent is unchanged, so a repeated call
			// leaves the widget where the tween stopped.
			if (_moveTween != null)
			{
				_moveTween.Stop ();
				TweensManager.RemoveAnimation(_moveTween);
				_moveTween = null;
			}
			if (parent == null || _currentParent == parent)
			{
				return;
			}
			_currentParent = parent;
			// World position is kept on reparenting, then the tween carries the widget from there
			// to the new parent's origin over 0.33 s of unscaled time.
			transform.SetParent (_currentParent, true);
		
			if (transform.localPosition.AlmostEqual (Vector3.zero))
			{
				return;
			}
			_moveTween = new TweenPosition (transform, transform.localPosition, Vector3.zero)
			{
				Creator = this,
				Easing = TweenEasing.CreateSimple(EasingType.EaseInOut, 1),
				Time = 0.33f,
				UnscaledTime = true,
				OnFinish = delegate
				{
					// The tween can finish after the widget is destroyed; Unity's overloaded null
					// check catches that.
					if (this == null || this.Destroyed ()) return;

					transform.localPosition = Vector3.zero;
			}};
			_moveTween.Play ();
		}

		#endregion
		
		#region IComparable<QLBattleGuiEnemySkillCooldownBehaviour>

		/// <summary>
		/// Ascending by last cooldown; a null other sorts before this.
		/// </summary>
		public int CompareTo(QLBattleGuiEnemySkillCooldownBehaviour other)
		{
			if (object.ReferenceEquals (this, other))
			{
				return 0;
			}
			if (object.ReferenceEquals(null, other))
			{
				return 1;
			}
			return _lastCooldown.CompareTo(other._lastCooldown);
		}

		#endregion
	}
}
