// Declares the namespaces the scripts only name in `using` lines; a namespace must hold something to exist, so each holds one internal empty placeholder class.
namespace DG.Tweening
{
    internal static class NamespaceMarker { }
}

namespace EasyMobile
{
    internal static class NamespaceMarker { }
}

namespace ExitGames.Client.Photon
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine.SceneManagement
{
    internal static class NamespaceMarker { }
}
