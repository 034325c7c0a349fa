/*
 * Lets each manager T be reached through a static Instance, which finds a live T in the scene on
 * first use and caches it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class SingletonMonoBehaviour<T> : MonoBehaviour
    where T : MonoBehaviour
{
    private static T instance;
    public static T Instance
    {
        get
        {
			if (instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));

				// When no T exists, an error is logged and null is returned, and the search
				// repeats on every later access.
				if (instance == null)
				{
					Debug.LogError(typeof(T) + " is nothing");
				}
			}

            return instance;
        }
    }
}
