/*
 * Declares one method that takes an IEnumerator coroutine to run.
 */
using System.Collections;

namespace Tornelia.Stone.Utils
{
	public interface ICouroutineRunner
	{
		void Run(IEnumerator coroutine);
	}
}
