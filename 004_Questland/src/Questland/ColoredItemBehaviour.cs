/*
 * Tints the attached SpriteRenderer with the hero's skin color, set on each HeroSkinColorChanged
 * event. The color is kept in _color so that OnEnable can apply it again. The event listener is
 * removed in OnDestroy.
 */
namespace Questland
{
	using UnityEngine;

	[RequireComponent(typeof(SpriteRenderer))]
	public class ColoredItemBehaviour : ExtendedMonoBehaviour
	{
		private SpriteRenderer _spriteRenderer;
		private Color _color;

		protected override void Awake()
		{
			this.ListenToEvents(GameEventType.HeroSkinColorChanged);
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
		/// Looks up the SpriteRenderer only while the cached reference is null, so callers don't
		/// rely on Awake having run first.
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
				case GameEventType.HeroSkinColorChanged:
					UpdateColor((Color)gameEvent.Parameter);
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		public void UpdateColor(Color color)
		{
			// Storing first keeps a color that arrives while no renderer is found; OnEnable passes
			// it back in here.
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
