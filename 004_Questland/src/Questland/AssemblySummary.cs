/*
 * Pairs an assembly name and size with its heap object summaries.
 */
using System.Collections.Generic;

namespace Questland
{
	public class AssemblySummary
	{
		public string Name;
		public long size = 0;
		public List<HeapObjectSummary> Objects = new List<HeapObjectSummary>();
		
		public AssemblySummary()
		{
		}
	}
}
