/*
 * Read-only view over an InfoData record that turns graphic IDs into asset bundle info through
 * GameMaster.Resources.
 */
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;

namespace Questland
{
	public class Info : DataObject<InfoData>
	{
		public int ID => Data.ID;
		public double TimestampToShowIn => Data.TimestampToShowIn;
		public string Title => Data.Title;
		public string Text => Data.Text;
		public NPCType NpcToSet => Data.NpcToSet;

		public AssetBundleInfo Bundle
		{
			get { return GameMaster.Resources.GetAssetBundleInfo(Data.GraphicsID); }
		}

		public AssetBundleInfo PopupGraphic
		{
			// An ID of 0 means no popup graphic. IsGraphicalPopupOnly is true only when a nonzero
			// ID resolves to a non-null bundle.
			get { return Data.PopupGraphicID == 0 ? null : GameMaster.Resources.GetAssetBundleInfo(Data.PopupGraphicID); }
		}

		public Place VisitPlace => Data.VisitPlace;
		public bool IsEventPopup => Data.IsEventPopup;

		public bool IsGraphicalPopupOnly()
		{
			return PopupGraphic != null;
		}
	}
}
