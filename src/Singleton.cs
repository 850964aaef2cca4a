using UnityEngine;

/// <summary>
/// A script made on first use on its own object, kept across scene loads. IsDestroyed turns true
/// once that object is gone (as at shutdown), so teardown code can skip making a new one.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;
	private static bool isDestroyed;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				instance = go.AddComponent<T>();
				isDestroyed = false;
			}
			return instance;
		}
	}

	public static bool HasInstance { get { return instance != null; } }

	public static bool IsDestroyed { get { return isDestroyed; } }

	/// <summary>
	/// Does nothing: reading Instance to call it makes the object.
	/// </summary>
	public void Ensure()
	{
	}

	public virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
			isDestroyed = true;
		}
	}
}
