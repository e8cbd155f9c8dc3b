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
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        // A pending operation: on a later frame it reaches progress 0.9, then runs activate once activation is allowed.
        internal AsyncOperation(Action activate)
        {
            this.activate = activate;
            startFrame = Time.frameCount;
            UnityHost.AddOperation(this);
        }
        internal static AsyncOperation Done()
        {
            var op = new AsyncOperation(null);
            op.Finish();
            return op;
        }

        internal void Tick()
        {
            if (isDone || Time.frameCount <= startFrame) return;
            progress = 0.9f;
            if (!allowSceneActivation) return;
            activate?.Invoke();
            Finish();
        }

        void Finish()
        {
            UnityHost.RemoveOperation(this);
            isDone = true;
            progress = 1f;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, bool loaded) { this.name = name; isLoaded = loaded; }
        public string name { get; }
        public bool isLoaded { get; }
        public int buildIndex => -1;
        public bool IsValid() => !string.IsNullOrEmpty(name);
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene("", false);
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
            active = new Scene(sceneName, true);
            UnityHost.SceneBuilder?.Invoke(sceneName);
        }
    }
}
