using UnityEngine;

/// <summary>
/// Base of the helpers that live once. Ptr() returns the live instance, else instantiates the
/// prefab Resources/Singletons/&lt;type name&gt;, which holds its fields.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T ptr = null;

	public static T Ptr()
	{
		if (ptr == null)
		{
			string path = "Singletons/" + typeof(T).Name;
			GameObject prefab = Resources.Load<GameObject>(path);
			if (prefab == null)
			{
				Debug.LogError("Assets/Resources/" + path + ".prefab could not be located.");
				return null;
			}
			ptr = Instantiate(prefab).GetComponent<T>();
			if (ptr == null)
			{
				Debug.LogError(typeof(T).Name + " Component not found in Assets/Resources/" + path + ".prefab");
			}
		}
		return ptr;
	}
}
