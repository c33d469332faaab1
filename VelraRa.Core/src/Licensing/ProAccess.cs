using VelraRa.Core.Tweaks;

namespace VelraRa.Core.Licensing;

public static class ProAccess
{
    /// <summary>A tweak is Pro when it sits on any tab other than General.</summary>
    public static bool IsPro(Tweak t) => t.Tab != TweakTab.General;
}
