/*
 * Holds no state; its private Start and Update methods have empty bodies.
 */
using UnityEngine;
using Network;
using Util;

namespace UI
{
	public class SimpleBoundaryTab
	{
		void Start () {
		}
			
		void Update () {
		}
	}
}
