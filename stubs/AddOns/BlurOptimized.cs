// Stand-in for the Standard Assets image effect BlurOptimized: a camera effect whose settings are
// kept; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
        public int downsample = 1;
        public float blurSize = 3f;
    }
}
