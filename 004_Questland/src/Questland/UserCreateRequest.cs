/*
 * Creates the user's hero on user/createuser/, sending the name, the gender as mapped by
 * ServerDictionary.Gender, and one integer per appearance choice. The constructor stores the
 * values and POSTParams writes all eleven fields in a fixed order.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class UserCreateRequest : HTTPRequest
	{
		private const string TAG_NAME = "name";
		private const string TAG_GENDER = "sex";
		private const string TAG_EYES = "body_eyes";
		private const string TAG_HAIR = "body_hair";
		private const string TAG_NOSE = "body_nose";
		private const string TAG_MOUTH = "body_mouth";
		private const string TAG_EYEBROWS = "body_eyebrows";
		private const string TAG_FACIAL = "body_facialhair";
		private const string TAG_SPECIAL = "body_facespecial";
		private const string TAG_SKINCOLOR = "skin_color";
		private const string TAG_HAIRCOLOR = "hair_color";

		private readonly string _name;
		private readonly string _gender;
		private readonly int _hairID;
		private readonly int _eyesID;
		private readonly int _mouthID;
		private readonly int _noseID;
		private readonly int _eyebrowsID;
		private readonly int _specialID;
		private readonly int _facialHairID;
		private readonly int _skinColor;
		private readonly int _hairColor;

		/// <summary>
		/// The parameterless constructor leaves the name and gender null and every ID 0, and does
		/// not pass true to the base, yet POSTParams still adds all eleven fields.
		/// </summary>
		public UserCreateRequest()
		{}

		/// <summary>
		/// Parameter names differ from the wire names: bodyID becomes skin_color and colorID
		/// becomes hair_color; the other IDs keep their part names.
		/// </summary>
		public UserCreateRequest(string name, HeroCharacteristics.Gender gender, int hairID, int eyesID, int mouthID, int noseID, int eyebrowsID, int specialID, int facialHairID, int bodyID, int colorID) : base(true)
		{
			_name = name;
			// Gender is converted to the server's string at construction, so POSTParams sends a
			// string under sex.
			_gender = ServerDictionary.Gender(gender);
			_hairID = hairID;
			_eyesID = eyesID;
			_mouthID = mouthID;
			_noseID = noseID;
			_specialID = specialID;
			_eyebrowsID = eyebrowsID;
			_facialHairID = facialHairID;
			_skinColor = bodyID;
			_hairColor = colorID;
		}

		public override string URL()
		{
			return "user/createuser/";
		}

		public override StoneWWWForm POSTParams()
		{
			var form = new StoneWWWForm();
			form.AddField(TAG_NAME, _name, true);
			form.AddField(TAG_GENDER, _gender, true);
			// Field order is eyes before hair, unlike the constructor's hair-first order; each
			// value still matches its field by name.
			form.AddField(TAG_EYES, _eyesID, true);
			form.AddField(TAG_HAIR, _hairID, true);
			form.AddField(TAG_NOSE, _noseID, true);
			form.AddField(TAG_MOUTH, _mouthID, true);
			form.AddField(TAG_EYEBROWS, _eyebrowsID, true);
			form.AddField(TAG_FACIAL, _facialHairID, true);
			form.AddField(TAG_SPECIAL, _specialID, true);
			form.AddField(TAG_SKINCOLOR, _skinColor, true);
			form.AddField(TAG_HAIRCOLOR, _hairColor, true);
			return form;
		}
	}
}
