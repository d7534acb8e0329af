// Stand-in for the Unity engine and plugins: namespaces the game only imports (UnityEngine.SceneManagement, UnityEngine.Networking, Standard Assets' CrossPlatformInput, the Spine runtime).
namespace UnityEngine.SceneManagement
{
	internal static class Placeholder
	{
	}
}

namespace UnityEngine.Networking
{
	internal static class Placeholder
	{
	}
}

namespace UnityStandardAssets.CrossPlatformInput
{
	internal static class Placeholder
	{
	}
}

namespace Spine.Unity
{
	internal static class Placeholder
	{
	}
}
