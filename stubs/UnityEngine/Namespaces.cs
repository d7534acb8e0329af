// Stand-in for the Unity engine and plugins: namespaces the game only imports (UnityEngine.SceneManagement, UnityEngine.Networking, Standard Assets' CrossPlatformInput, the Spine runtime).
namespace UnityEngine.SceneManagement
{
	internal static class Imported
	{
	}
}

namespace UnityEngine.Networking
{
	internal static class Imported
	{
	}
}

namespace UnityStandardAssets.CrossPlatformInput
{
	internal static class Imported
	{
	}
}

namespace Spine.Unity
{
	internal static class Imported
	{
	}
}
