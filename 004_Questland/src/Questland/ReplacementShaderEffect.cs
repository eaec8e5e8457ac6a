using UnityEngine;

namespace Questland
{
	[ExecuteInEditMode]
	public class ReplacementShaderEffect : MonoBehaviour
	{
		/// <summary>
		/// Shared by every instance, so cameras enabled later pick up the current shader in
		/// OnEnable.
		/// </summary>
		private static Shader _currentShader;

		#region monobehaviour

		private void OnEnable()
		{
			ReplaceShader(_currentShader);
		}

		private void ReplaceShader(Shader shader)
		{
			Camera c = GetComponent<Camera>();

			if(c == null)
			{
				return;
			}

			if(shader != null)
			{
				// Objects whose RenderType tag has no match in the replacement shader are not
				// drawn.
				c.SetReplacementShader(shader, "RenderType");
			}
			else
			{
				c.ResetReplacementShader();
			}
		}

		private void OnDisable()
		{
			Camera c = GetComponent<Camera>();

			if(c != null)
			{
				c.ResetReplacementShader();
			}
		}
		#endregion

		private void UpdateShaders()
		{
			ReplaceShader(_currentShader);
		}

		/// <summary>
		/// Call after assigning new shaders to the materials used in the scene, to update the changed shaders
		/// </summary>
		public static void UpdateEffect()
		{
			if(GameplaySettings.IsProd())
			{
				return;
			}

			ReplacementShaderEffect[] effects = Resources.FindObjectsOfTypeAll<ReplacementShaderEffect>();

			for(int i = 0; i < effects.Length; ++i)
			{
				effects[i].UpdateShaders();
			}
		}
		/// <summary>
		/// Call to replace all the shader
		/// </summary>
		/// <param name="enable"> If this is true, all shader will replaced by overdraw shader </param>
		public static void EnableOverDraw(bool enable)
		{
			if(GameplaySettings.IsProd())
			{
				return;
			}

			// Loads the shader only when enabling with none set; every other call clears it.
			_currentShader = enable && _currentShader == null ? Shader.Find("Questland/Over Draw") : null;

			Camera[] cameras = Resources.FindObjectsOfTypeAll<Camera>();

			for(int i = 0; i < cameras.Length; ++i)
			{
				Camera c = cameras[i];
				ReplacementShaderEffect effect = c.gameObject.GetComponent<ReplacementShaderEffect>() ?? c.gameObject.AddComponent<ReplacementShaderEffect>();
				effect.UpdateShaders();
				effect.enabled = enable;

				if(enable)
				{
					// Black backdrop for the overdraw view; not restored when disabled.
					c.backgroundColor = Color.black;
				}
			}
		}
	}
}
