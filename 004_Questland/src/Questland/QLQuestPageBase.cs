/*
 * Holds the serialized quest type that selects what a page lists.
 */
using UnityEngine;

namespace Questland
{
	public class QLQuestPageBase : ExtendedMonoBehaviour
	{
		//Fields
		[SerializeField]
		protected QuestType _type;

		public virtual QuestType GetQuestType()
		{
			return _type;
		}
	}
}
