// Stand-in for the KBEngine client plugin's Dbg logger: messages below debugLevel are dropped, the rest go to Unity's log.
namespace KBEngine
{
    using UnityEngine;

    public static class Dbg
    {
        public static DEBUGLEVEL debugLevel = DEBUGLEVEL.DEBUG;

        public static void DEBUG_MSG(object s)
        {
            if (debugLevel <= DEBUGLEVEL.DEBUG)
            {
                Debug.Log("KBE::DEBUG " + s);
            }
        }

        public static void WARNING_MSG(object s)
        {
            if (debugLevel <= DEBUGLEVEL.WARNING)
            {
                Debug.LogWarning("KBE::WARNING " + s);
            }
        }

        public static void ERROR_MSG(object s)
        {
            if (debugLevel <= DEBUGLEVEL.ERROR)
            {
                Debug.LogError("KBE::ERROR " + s);
            }
        }
    }
}
