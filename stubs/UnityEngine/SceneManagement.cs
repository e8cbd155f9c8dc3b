// Stand-in for UnityEngine.SceneManagement and AsyncOperation (Unity engine): scenes are built by the host's scene table.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        readonly Action activate;
        readonly int startFrame;
        public bool isDone { get; private set; }
        public float progress { get; private set; }

        // A pending operation: on a later frame it runs activate and completes.
        internal AsyncOperation(Action activate)
        {
            this.activate = activate;
            startFrame = Time.frameCount;
            UnityHost.AddOperation(this);
        }

        internal void Tick()
        {
            if (isDone || Time.frameCount <= startFrame) return;
            activate?.Invoke();
            Finish();
        }

        void Finish()
        {
            UnityHost.RemoveOperation(this);
            isDone = true;
            progress = 1f;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene("");
        public static Scene GetActiveScene() => active;

        // Inside a frame the load happens at the frame's end, as Unity loads on the next frame; outside a frame at once.
        public static void LoadScene(string sceneName)
        {
            if (UnityHost.inStep) UnityHost.pendingScene = sceneName;
            else Load(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => new AsyncOperation(() => Load(sceneName));

        internal static void Load(string sceneName)
        {
            foreach (var go in UnityHost.SceneObjects().ToArray())
                if ((object)go.transform.parentField == null && !go.dontDestroy) Object.DestroyNow(go);
            active = new Scene(sceneName);
            UnityHost.SceneBuilder?.Invoke(sceneName);
        }
    }
}
