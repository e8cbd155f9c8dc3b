using UnityEngine;

/// <summary>
/// A scene component reached through a static Instance: the last one to wake up, or the live one
/// found in the scene when none has woken up yet. Null when the scene has none.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<T>();
            return _instance;
        }
    }

    public virtual void Awake()
    {
        _instance = this as T;
    }

    public virtual void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }
}
