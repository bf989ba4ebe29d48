// Stand-in for the Unity engine: Physics (3D), only its gravity, which the game's ballistics read.
namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }
}
