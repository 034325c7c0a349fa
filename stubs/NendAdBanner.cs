/*
 * Stand-in for the ad banner plugin (an ad service, not rebuilt): Show and Hide are logged.
 */
using UnityEngine;

namespace NendUnityPlugin.AD
{
	public class NendAdBanner : MonoBehaviour
	{
		public void Show()
		{
			Debug.Log("[ad] banner shown");
		}

		public void Hide()
		{
			Debug.Log("[ad] banner hidden");
		}
	}
}
