/*
 * Holds the slots a spin shows; more than one marks a ten-spin result.
 */
using System.Collections.Generic;

namespace Questland
{

	public class SpinResult
	{
		public readonly List<int> SlotsToShow = new List<int>();

        public bool IsSpinX10Result
        {
            get { return SlotsToShow.Count > 1; }
        }
    }
}
