/*
 * Restores the normal camera through ShootModeManager when a Player-tagged collider enters this
 * trigger.
 */
using UnityEngine;

public class ReturnToNormalCameraCollider : MonoBehaviour
{
	private void OnTriggerEnter( Collider a_other )
	{
		if( a_other.CompareTag( "Player" ) )
		{
			ShootModeManager.instance.SwitchBackToNormalCamera();
		}
	}
}
