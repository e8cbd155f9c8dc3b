using UnityEngine;

/// <summary>
/// A scene component of which one is live at a time. The instance is recorded in Awake; if it is
/// asked for before that (or the Awake was replaced), the live object is looked up.
/// </summary>
public class BSingleton<T> : MonoBehaviour where T : MonoBehaviour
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

    public static T Ins
    {
        get { return Instance; }
    }

    protected virtual void Awake()
    {
        _instance = this as T;
    }

    protected virtual void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }
}
