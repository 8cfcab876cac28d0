// Stands in for outside libraries that game files import but use nothing from.
// Each namespace only has to exist; a namespace without a public type does not reach the compiled
// assembly, so each holds one unused public marker type. (DG.Tweening lives in Tween/DOTween.cs and
// UnityEngine.Localization.Metadata in Localization/Localization.cs.)
namespace Cinemachine { public static class NamespaceStandIn { } }
namespace Cinemachine.Utility { public static class NamespaceStandIn { } }
namespace HighlightPlus { public static class NamespaceStandIn { } }
namespace UIExtensions { public static class NamespaceStandIn { } }
namespace Michsky.UI.ModernUIPack { public static class NamespaceStandIn { } }
namespace Facepunch.Steamworks { public static class NamespaceStandIn { } }
namespace Steamworks.ServerList { public static class NamespaceStandIn { } }
namespace UnityEngine.AI { public static class NamespaceStandIn { } }
namespace UnityEngine.UIElements { public static class NamespaceStandIn { } }
namespace UnityEngine.Rendering.PostProcessing { public static class NamespaceStandIn { } }
namespace UnityEngine.Serialization { public static class NamespaceStandIn { } }
namespace UnityEngine.Scripting.APIUpdating { public static class NamespaceStandIn { } }
