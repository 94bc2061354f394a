// Stand-in for the trail add-on's SmoothTrail (PigeonCoopToolkit.Effects.Trails): a component that
// keeps whether it emits. Nothing is drawn.
namespace PigeonCoopToolkit.Effects.Trails
{
    public class SmoothTrail : UnityEngine.MonoBehaviour
    {
        public bool Emit = true;
    }
}
