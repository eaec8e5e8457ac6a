/*
 * Calls the user/listtavernenergy endpoint through the parameterless base constructor and adds no
 * form fields.
 */
using Tornelia.Stone.Network;

namespace Questland {
	public class ListTavernEnergyRequest : HTTPRequest {
		public ListTavernEnergyRequest (): base() { }
		public override string URL (){
			return "user/listtavernenergy/";
		}
	}
}
