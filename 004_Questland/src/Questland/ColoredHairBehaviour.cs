/*
 * Tints the attached SpriteRenderer with the hero's hair color, applied on each
 * HeroHairColorChanged event. The last color is kept in _color so that OnEnable can apply it again
 * after the object was inactive. The event listener is removed in OnDestroy.
 */
namespace Questland
{
	using UnityEngine;

	[RequireComponent(typeof(SpriteRenderer))]
	public class ColoredHairBehaviour : ExtendedMonoBehaviour
	{
		private SpriteRenderer _spriteRenderer;
		private Color _color;

		protected override void Awake()
		{
			this.ListenToEvents(GameEventType.HeroHairColorChanged);
			base.Awake();

			this._spriteRenderer = this.GetComponent<SpriteRenderer>();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.GetRenderer();
			this.UpdateColor(this._color);
		}

		private void OnDestroy()
		{
			this.RemoveEventsDelegate();
		}

		/// <summary>
		/// Fetches the renderer only while the cached field is null, so OnEnable and UpdateColor
		/// don't depend on Awake having cached it.
		/// </summary>
		private void GetRenderer()
		{
			if (this._spriteRenderer == null)
			{
				this._spriteRenderer = GetComponent<SpriteRenderer>();
			}
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroHairColorChanged:
					this.UpdateColor((Color)gameEvent.Parameter);
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		public void UpdateColor(Color color)
		{
			// The color is stored before the renderer check, so a color that arrives while no
			// renderer is found is still applied on the next enable.
			this._color = color;
			this.GetRenderer();

			if (this._spriteRenderer == null)
			{
				return;
			}

			this._spriteRenderer.color = color;
		}
	}
}
