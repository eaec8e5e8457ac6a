/*
 * Resizes its own RectTransform to fit its active children stacked vertically. The height becomes
 * the sum of their heights plus _bottomMargin, and the width stays as it is. The layout passes
 * call SetupHeight, and Refresh runs it again one frame later.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	[RequireComponent(typeof(RectTransform))]
	public class QLContentHeightFitter : LayoutGroup
	{
		[SerializeField] private int _bottomMargin;

		protected override void Awake()
		{
			_myRect = GetComponent(typeof(RectTransform)) as RectTransform;
			base.Awake();
		}

		public override void CalculateLayoutInputVertical()
		{
			SetupHeight();
		}

		public override void SetLayoutHorizontal()
		{
			SetupHeight();
		}

		public override void SetLayoutVertical()
		{
			SetupHeight();
		}
		
		private void SetupHeight()
		{
			if (_myRect == null) return;
			var childs = GetChilds();
			
			var heightSum = 0;
			
			for (int i = 0, count = childs.Count; i <count; i++)
			{
				var child = childs[i];
				// Each height is truncated to an int before it is added. Children of 40.7 and 30.2
				// give 40 + 30 = 70, and with a margin of 10 the result is 80.
				heightSum += ((int) child.rect.height);
			}

			_myRect.sizeDelta = new Vector2(_myRect.sizeDelta.x, heightSum + _bottomMargin);
		}
		
		private List<RectTransform> GetChilds()
		{
			List<RectTransform> rectTransforms = new List<RectTransform>();
			for (int i = 0, count = rectTransform.childCount; i < count; i++)
			{
				Transform child = rectTransform.GetChild(i);
				// activeSelf ignores the parents, so only each child's own active flag decides
				// whether it counts.
				if (child.gameObject.activeSelf)
				{
					rectTransforms.Add(child as RectTransform);
				}
			}
			return rectTransforms;
		}

		public void Refresh()
		{
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
			{
				// The delayed job can fire after this component has been destroyed, so it checks
				// first.
				if (this == null || this.Destroyed()) return;
				SetupHeight();
			}, this));
		}

		private RectTransform  _myRect;
	}
}
