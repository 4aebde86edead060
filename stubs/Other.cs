// Stand-ins for the remaining outside libraries, written for this project: TextMeshPro (TMPro) and
// the namespace Unity and UnityEngine.Serialization, which the files only import; and the Standard
// Assets image effects (UnityStandardAssets.ImageEffects), components that only hold their fields.
using UnityEngine;

namespace TMPro {
    // The files import TMPro but use none of it; a namespace needs a type to exist in the assembly.
    internal static class Namespace { }
}

namespace Unity {
    // The files import Unity but use none of it; a namespace needs a type to exist in the assembly.
    internal static class Namespace { }
}

namespace UnityEngine.Serialization {
    // Knife.cs imports it but uses none of it; a namespace needs a type to exist in the assembly.
    internal static class Namespace { }
}

namespace UnityStandardAssets.ImageEffects {
    public class PostEffectsBase : MonoBehaviour { }
    public class ImageEffectBase : MonoBehaviour { }

    public class BloomOptimized : PostEffectsBase {
        public float threshold = 0.25f;
        public float intensity = 0.75f;
    }

    public class ColorCorrectionRamp : ImageEffectBase { }
    public class MotionBlur : ImageEffectBase { }
    public class ScreenOverlay : PostEffectsBase { }
    public class VignetteAndChromaticAberration : PostEffectsBase { }
}
