/*
 * Empty component: Start and Update contain no code.
 */
using UnityEngine;

public class FungiDesktopInput : MonoBehaviour 
{
	void Start()
	{

	}

	void Update()
	{
	}
}
