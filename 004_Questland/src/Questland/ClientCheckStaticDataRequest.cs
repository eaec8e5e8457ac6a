/*
 * Asks "client/checkstaticdata/" to check static data, reporting the device's graphics quality and
 * platform in one field.
 */
using Tornelia.Stone.Network;


namespace Questland {

    /// <summary>
    /// POST client/checkstaticdata/
    /// Response:
    ///   OK 540ClientCheckStaticDataResponse
    ///   Fail
    /// </summary>
    public class ClientCheckStaticDataRequest : HTTPRequest {

        public ClientCheckStaticDataRequest() : base(true) {
        }
        
        public override string URL() {
            return "client/checkstaticdata/";
        }

        public override StoneWWWForm POSTParams() {
            var form = new StoneWWWForm();
            // The value is the two ServerDictionary names joined by an underscore; for example,
            // names "x" and "y" give "x_y".
            form.AddField("graphics_quality", string.Format("{0}_{1}", ServerDictionary.GetGraphicsQualityName(Device.GraphicsQuality), 
                ServerDictionary.GetPlatformGraphicName(Device.Platform)), false);
            return form;
        }
    }
}
