/*
 * Holds BodyPart objects keyed by their ID, built from data records. GetBodyParts returns filtered
 * and sorted copies of the collection. The element queries build on its creation-only filter to
 * pick random parts. The purchase methods set or clear each part's Purchased flag in place.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{

	public class BarberShop:DictionaryMultiDataContainer<BodyPart,BodyPartData>{
		protected override bool AreSame(BodyPartData a, BodyPartData b){return a.ID==b.ID;}
		protected override BodyPart Create(BodyPartData data){
			return DataObject<BodyPartData>.Create<BodyPart>(data);
		}

		public List<BodyPart> GetBodyParts(bool creationPartsOnly, bool sorted)
		{
			// Copies the values so filtering and sorting never touch the stored dictionary.
			List<BodyPart> result = new List<BodyPart>(DictObjects.Values);
			if (creationPartsOnly)
			{
				// Walks backwards so RemoveAt does not shift entries still to be checked; parts
				// needing a level above 1 are dropped.
				for (int i = result.Count - 1; i >= 0; i--)
				{
					if (result[i].RequiredLevel > 1)
					{
						result.RemoveAt(i);
					}
				}
			}
			if (sorted)
			{
				// Ascending by OrderBy.
				result.Sort((x,y) => x.OrderBy.CompareTo(y.OrderBy));
			}
			return result;
		}

		public BodyPart GetBodyPartByID(int id)
		{
			BodyPart bodyPart;
			// A missing id leaves bodyPart null, and null is returned.
			DictObjects.TryGetValue(id, out bodyPart);

			return bodyPart;
		}

		public void HeroPurchasedPart(int id)
		{
			BodyPart bodyPart=GetBodyPartByID(id);
			bodyPart.Data.Purchased = true;
		}

		public void MarkAllPartNotPurchased()
		{
			// Clears the flag on every stored part's data in place.
			foreach(KeyValuePair<long, BodyPart> pair in DictObjects.Each())
			{
				pair.Value.Data.Purchased = false;
			}
		}

		public int GetRandomPartIdForElement(HeroBody.Element element)
		{
			List<BodyPart> bodyParts = GetBodyPartsForElement(element);
			if (bodyParts == null || bodyParts.Count == 0)
			{
				// 0 is returned both for Unknown and when no creation part matches the element.
				return 0;
			}
			
			int partIndex = GMath.RandomInt(0, bodyParts.Count);
			return bodyParts[partIndex].ID;
		}

		public List<BodyPart> GetBodyPartsForElement(HeroBody.Element element)
		{
			if (element == HeroBody.Element.Unknown)
			{
				return null;
			}

			List<BodyPart> parts = new List<BodyPart>();
			
			// Only parts with RequiredLevel of 1 or less are candidates, unsorted, in dictionary
			// order.
			List<BodyPart> bodyParts = GetBodyParts(true, false);
			int iMax = bodyParts.Count;
			for (int i = 0; i < iMax; i++)
			{
				BodyPart bodyPart = bodyParts[i];
				if (bodyPart.BodyElement == element)
				{
					parts.Add(bodyPart);
				}
			}

			return parts;
		}

		protected override long DataKey (BodyPartData data)
		{
			return data.ID;
		}
	}
	
}
