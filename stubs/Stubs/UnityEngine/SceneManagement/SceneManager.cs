// Stand-in for UnityEngine.SceneManagement (headless): the one scene there is, and its root GameObjects.
using UnityEngine.Headless;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public GameObject[] GetRootGameObjects() => SceneObjects.GetRootGameObjects();
    }

    public static partial class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
