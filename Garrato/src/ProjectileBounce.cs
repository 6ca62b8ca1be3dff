/*
 * Holds a bounce factor, limited to 0 through 1 in the Inspector.
 */
using UnityEngine;

namespace Garrato
{
public class ProjectileBounce : MonoBehaviour
{
	[Range(0,1)]
	public float bounceAmount = 1;
}
}
