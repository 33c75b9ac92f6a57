// Stand-in for HOTween (Holoville): the inspector tween component; a plain holder here.
using UnityEngine;

namespace Holoville.HOTween
{
	public class HOTweenComponent : MonoBehaviour
	{
	}
}
