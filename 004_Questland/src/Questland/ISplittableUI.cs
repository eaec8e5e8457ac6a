using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Position and scale changes apply to the object's own layer after Split.
    /// </summary>
    public interface ISplittableUI
    {
		/// <sumary>
		/// Checks if ISplittableUI actually has its own layer
        /// and can be split.
		/// </sumary>
		bool IsSplitted { get; }

		/// <sumary>
		/// Moves the splitted object to new "global" location
		/// </sumary>
        void ChangeLocalPosition( Vector2 newPosition );

		/// <sumary>
		/// Scale the spitted object
		/// </sumary>
        void ChangeLocalScale( Vector3 localScale );

		/// <sumary>
		/// Creates new layer and moves UI to that layer,
		/// allowing animations and moving around Screen.
		/// 
		/// If something else in code moves the layer, ti will
		/// move the splitted UI too.
        /// 
        /// When UI is splitted, It's still part local UI layer,
        /// only that it has it's own layer to control it's position, scale
        /// and other properties
		/// </sumary>
        void Split();
    }
}
