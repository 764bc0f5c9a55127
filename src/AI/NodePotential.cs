/*
 * An empty class with only a parameterless constructor and no state.
 */
using UnityEngine;


namespace AI
{
	public class NodePotential
	{
		public NodePotential ()
		{
			
		}
		
	}
}
