// Stand-in for the FinalIK add-on's AimIK (RootMotion.FinalIK): a component whose solver keeps the
// weight the scripts set. No inverse kinematics is solved.
namespace RootMotion.FinalIK
{
    [System.Serializable]
    public class IKSolverAim
    {
        public float IKPositionWeight = 1f;
    }

    public class AimIK : UnityEngine.MonoBehaviour
    {
        public IKSolverAim solver = new IKSolverAim();
    }
}
