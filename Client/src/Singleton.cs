using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;
    private static bool instantiated;

    public static T Instance
    {
        get
        {
            // The search runs only until an instance is found, and again once it is destroyed; if no
            // instance is found, each later access searches again and logs a warning.
            if (!instantiated || instance == null)
            {
                // Inactive objects are also found, so an instance can be returned before its Awake
                // has run.
                instance = FindFirstObjectByType<T>(FindObjectsInactive.Include);
                if (instance == null)
                    Debug.LogWarning($"Tried to access singleton instance of type {typeof(T).Name} before it was instantiated, and no component of a matching type was found in the scene.");
                else
                    instantiated = true;
            }

            return instance;
        }
    }

    protected virtual void Awake()
    {
        // A second instance removes only this component and keeps the existing instance.
        if (instantiated && instance != null && instance != this)
        {
            Destroy(this);
            Debug.LogError($"{GetType().Name} instance already created.");
            return;
        }

        instance = (T)this;
        instantiated = true;
        Debug.Log($"{GetType().Name} instance created.");
    }
}
