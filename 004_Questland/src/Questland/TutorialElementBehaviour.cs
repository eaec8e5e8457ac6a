/*
 * Registers each enabled tutorial element with QLTutorialManager and unregisters it when it is
 * disabled or destroyed. The inspector fields describe how the element is highlighted. UserData is
 * part of what the manager is given on registration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Questland;

namespace Questland
{
	public class TutorialElementBehaviour : MonoBehaviour
	{
		public TutorialElementType Type;
		public bool RoundCorners;
		public bool TapInZone;
		public bool ShowTap;
		public bool ShowArrow;
		public RectTransform ButtonWidget;
		
		public bool DontCreateObjectOverUUI;
	
		public RectTransform TutorialElementRectToHighlight;
		public List<RectTransform> TutorialElementRects;
		public TextPosition TapTitlePosition;

		private bool _registered;
		[SerializeField] private int _userData;


		public int UserData
		{
			get => _userData;
			set
			{
				// The element is unregistered before the value changes, then registered again only
				// while active in the hierarchy, so the manager never keeps the entry made under
				// the old value.
				QLTutorialManager.UnregisterElement(this);
                
				_userData = value;

				if (gameObject.activeInHierarchy)
				{
					QLTutorialManager.RegisterElement(this);
				}
			}
		}

		private void OnEnable()
		{
			QLTutorialManager.RegisterElement(this);
			_registered = true;
		}

		private void OnDisable()
		{
			QLTutorialManager.UnregisterElement(this);
			_registered = false;
		}

		private void OnDestroy()
		{
			QLTutorialManager.UnregisterElement(this);
			_registered = false;
		}

		private void Update()
		{
			if (!_registered)
			{
				QLTutorialManager.RegisterElement(this);
				_registered = true;
			}
		}
	}
}
