/*
 * Lists kinds of animation data, with zero reserved for Unknown.
 */
using UnityEngine;

namespace Questland.Tools
{
	#region QL_MonsterAnimationData

	public enum MonsterAnimationDataType
	{
		Unknown = 0,
		Monster,
		MonsterPreview,
		MonsterAvatar,
		Location,
	}

	#endregion
}
