// Stand-in for the Unity engine: UnityEngine.SceneManagement, scene loading by build index (scenes built by the start's builders).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int m_BuildIndex;

        internal Scene(int buildIndex) { m_BuildIndex = buildIndex; }

        public int buildIndex { get { return m_BuildIndex; } }
    }

    public static class SceneManager
    {
        /// <summary>Loads the scene at the end of this frame (or at the start of the next one when called between frames).</summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }

        /// <summary>Loads the scene at the start of the next frame, or later while allowSceneActivation is false
        /// (progress stays at 0.9 meanwhile).</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Engine.RequestSceneAsync(sceneBuildIndex); }

        public static Scene GetActiveScene() { return new Scene(Engine.ActiveScene); }
    }
}
