/*
 * Fetches the texture for one body-part graphic from the asset bundle keyed by the graphic's id.
 * Load builds on GetTexture and wraps the texture with the part's name in a TextureGraphic, so
 * both paths share one failure rule: a missing bundle still calls back, with a null texture.
 */
using System;
using UnityEngine;
using Tornelia.Stone.Network;

namespace Questland
{
	public class BodyPartGraphicInfo : DataObject <BodyPartGraphicInfoData>
	{
		public BodyPartGraphicInfo()
		{

		}

		public string Name { get { return Data.Name; } }

		public int GraphicID { get { return Data.Id; } }

		public void GetTexture(Action <Texture2D> onFinish)
		{
            GameMaster.Resources.GetAssetBundle(Data.Id, delegate (Tornelia.Stone.Resources.ResourceInfo info, Action action) {
                if (info == null)
                {
                    GLog.Error("Can't load texture for Body Part Graphic info", string.Format("Tried to get body part texture by Graphic Id:{0}", Data.Id));
                    // The caller gets null instead of waiting forever.
                    onFinish(null);
                }
                else
                {
                    onFinish(info.Texture);
                    // The resource callback's own action runs only after onFinish, and only when
                    // loading succeeded.
                    action();
                }
            }, null);
		}

		public void Load(Action <TextureGraphic> action)
		{
			if (action == null)
			{
				GLog.Error("Action cannot be null");
				return;
			}

			GetTexture(delegate (Texture2D txd) {
				if (txd == null)
				{
					GLog.Warning("Received texture2d for body part graphic info is null");
				}

				action(new TextureGraphic { Name = Name, Texture2D = txd });
			});
		}
	}
}
