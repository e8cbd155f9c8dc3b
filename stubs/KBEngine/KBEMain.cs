// Stand-in for the KBEngine client plugin's KBEMain component: server address, initKBEngine, main-thread event pump.
namespace KBEngine
{
    using UnityEngine;

    public class KBEMain : MonoBehaviour
    {
        public string ip = "127.0.0.1";
        public int port = 20013;

        // The connection outlives scene changes: the Start scene's object is kept when Login and MainMenu load.
        protected void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public virtual void installEvents()
        {
        }

        public void initKBEngine()
        {
            new KBEngineApp(new KBEngineArgs { ip = ip, port = port });
        }

        // LateUpdate, not Update: a subclass's own Update (ClientApp has one) hides a base Update in Unity.
        protected void LateUpdate()
        {
            if (KBEngineApp.app != null)
            {
                KBEngineApp.app.process();
            }
            Event.processOutEvents();
        }

        protected void OnDestroy()
        {
            Event.deregisterOut(null, this, null);
            if (KBEngineApp.app != null)
            {
                KBEngineApp.app.destroy();
            }
        }
    }
}
