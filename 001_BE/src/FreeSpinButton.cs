using UnityEngine;

public class FreeSpinButton : MonoBehaviour {

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Opens the roulette's default pool.
    /// </summary>
    public void OnFreeSpin()
    {
        ObraNor.RouletteMgr.Instance.OpenPoolDefault();
    }
}
