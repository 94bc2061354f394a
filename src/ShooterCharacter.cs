/*
 * Holds a shooter character's animator, aim IK and gun. Every frame it sets the IK weight from an
 * animator curve. SwitchWeapons swaps the guns of two characters.
 */
using UnityEngine;

public class ShooterCharacter : MonoBehaviour
{
    public Transform projectileSpawnPoint;
    public Transform lookAtPoint;
    public BaseShooter.TargetDirection targetDirection;
    public Animator characterAnimator;
    [HideInInspector]
    public RootMotion.FinalIK.AimIK aimIK;
    public Transform gun;

    void Start()
    {
        aimIK = characterAnimator.GetComponent<RootMotion.FinalIK.AimIK>();
    }

    void Update()
    {
        // The animator's IKWeight parameter drives the IK blend each frame.
        aimIK.solver.IKPositionWeight = characterAnimator.GetFloat("IKWeight");
    }

    public void SwitchWeapons(ShooterCharacter a_character)
    {
        Transform gunParent = gun.parent;
        Transform otherGunParent = a_character.gun.parent;

        gun.SetParent(otherGunParent);
        a_character.gun.SetParent(gunParent);

        // Each gun is reset to its new parent's origin, then the references and spawn points are
        // swapped, so each character fires from the gun it now holds.
        gun.localPosition = Vector3.zero;
        a_character.gun.localPosition = Vector3.zero;

        gun.localRotation = Quaternion.identity;
        a_character.gun.localRotation = Quaternion.identity;

        Transform swapGun = gun;
        gun = a_character.gun;
        a_character.gun = swapGun;

        Transform swapSpawnPoint = projectileSpawnPoint;
        projectileSpawnPoint = a_character.projectileSpawnPoint;
        a_character.projectileSpawnPoint = swapSpawnPoint;
    }
}
