using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BaseShooter : MonoBehaviour
{
	public enum BumpDirection
	{
		LEFT,
		RIGHT,

		BACK
	}

	public enum TargetDirection
	{
		LEFT,
		RIGHT,

		BEHIND,

		TOTAL
	}

	private const float TARGET_UPDATE_TICK_RATE = 0.0f;

	public TargetDirection targetDirection;

	[HideInInspector]
	public ShooterCharacter character;

	private bool hasShootAnimation;

	public GameObject root;

	public Transform directionCheckPoint;

	public bool withPlayer;

	private WaitForSeconds targetWait;
	private bool waitingForTarget;
	
	public float timeBetweenShots;
	private float shootWaitTime;
	
	public int damage;

    public DifficultyVariableInt enemyDamage;

	public int numberOfShotsAtATime = 1;
	
	public int clipSize = 30;
	private int bulletsLeftInClip;
	
	public float reloadTime = 3.0f;
	private WaitForSeconds reloadWait;
	private bool reloading;

	public float shootRange = 5.0f;

	private Vector3 defaultLookAtPointLocalOffset;
	public float lookAtPointMoveSpeed = 10.0f;

	public float shotEndPointVariance;
	
	private EnemyManager enemyManager;
	
	private Player player;
	private BaseCar attachedCar;
	private BaseCar target;
	private BoxCollider targetCollider;

	private Collider colliderToIgnore;

	public bool useShotgunParticles;

	private ShooterManager shooterManager;

	// NOTE: FOR MANUAL CONTROL
	public float maxShootAngle;
	public bool autoShoot = true;
	public GameObject manualTarget;

	void Start()
	{
        if (withPlayer)
        {
            enemyManager = EnemyManager.instance;
        }
        else
        {
            player = Player.instance;
        }

        shootWaitTime = UnityEngine.Random.Range(0.0f, timeBetweenShots);

		attachedCar = transform.parent.GetComponent<BaseCar>();

		targetWait = new WaitForSeconds( TARGET_UPDATE_TICK_RATE );

		ShooterCharacter[] shooterChars = root.GetComponentsInChildren<ShooterCharacter>();

		colliderToIgnore = transform.parent.GetComponent<Collider>();

		foreach( ShooterCharacter shooterChar in shooterChars )
		{
			if( shooterChar.targetDirection == targetDirection )
			{
				character = shooterChar;
				break;
			}
		}

		if( character == null )
		{
			Debug.LogError( "No valid shooter character for shooter!" );
		}

		if( character.lookAtPoint != null )
		{
			defaultLookAtPointLocalOffset = character.lookAtPoint.localPosition;
		}

        ChooseTarget();

		reloadWait = new WaitForSeconds( reloadTime );
		StartCoroutine( ReloadWeapon() );

		shooterManager = ShooterManager.instance;

		maxShootAngle *= Mathf.Deg2Rad;

		hasShootAnimation = character.characterAnimator.HasState( 0, Animator.StringToHash( "Shoot" ) );

        if (!withPlayer)
        {
            damage = enemyDamage.value;
        }
    }

	protected virtual void OnEnable()
	{
		waitingForTarget = false;
		reloading = false;
	}

	protected virtual void Update()
	{
		if( character.lookAtPoint != null )
		{
			if( target )
			{
				character.lookAtPoint.position = Vector3.Lerp( character.lookAtPoint.position, target.root.position + new Vector3( 0.0f, 0.8f, 0.0f ), 0.1f );
			}
			else
			{
				character.lookAtPoint.localPosition = Vector3.Lerp( character.lookAtPoint.localPosition, defaultLookAtPointLocalOffset, 0.4f );
			}
		}

		//if waiting for target cannot find new target or is manual, just wait
        if( bulletsLeftInClip <= 0 )
        {
            if( !waitingForTarget || !autoShoot)
            {
				if( !reloading )
				{
					StartCoroutine( ReloadWeapon() );
				}
            }
        }

		if( !autoShoot )
		{
			return;
		}

		if( bulletsLeftInClip > 0 )
		{
            if( target != null )
            {
				shootWaitTime -= Time.deltaTime;

                if( ShootCondition() ) 
                {
					//if we target is not facing or not in range of a shooter, select a new target
					if( !FacingTarget( target ) || !InRange( target ) )
					{
						ChooseTarget();
					}
					else
					{
						Shoot();
					}
                }
            }
            else if( !waitingForTarget )
            {
                waitingForTarget = true;
                StartCoroutine( WaitForTarget() );
			}    
		}
	}

	public void EnterManualMode()
	{
		autoShoot = false;
		if( character != null )
		{
			character.characterAnimator.SetTrigger( "3PStart" );
		}
	}

	public void LeaveManualMode()
	{
		autoShoot = true;
		waitingForTarget = false;
		if( character != null )
		{
			character.characterAnimator.SetBool( "3PShooting", false );
			character.characterAnimator.SetTrigger( "3PEnd" );
		}
	}

	public bool ManualShoot( Ray a_lookRay )
	{
		// different shooters have different amounts of guns and clipsizes
		if( bulletsLeftInClip > 0 )
		{
			shootWaitTime -= Time.deltaTime;

			if( shootWaitTime < 0.0f )
			{
				shootWaitTime = timeBetweenShots;
				
				shooterManager.SpawnMuzzleFlash( !useShotgunParticles, character.projectileSpawnPoint );

				for( int i = 0; i < numberOfShotsAtATime; ++i )
				{
					Vector3 shootDirection = new Vector3( a_lookRay.direction.x, a_lookRay.direction.y, a_lookRay.direction.z * ShootModeManager.instance.shootExtraAimAmount );
					Quaternion rotation = Quaternion.LookRotation( shootDirection );
					shooterManager.SpawnBulletTrail( !useShotgunParticles, false, attachedCar.root.forward * attachedCar.forwardSpeed, rotation, character.projectileSpawnPoint, colliderToIgnore );

					bulletsLeftInClip--;
				}

				if( bulletsLeftInClip <= 0 )
				{
					character.characterAnimator.SetBool( "3PShooting", false );
					character.characterAnimator.SetTrigger( "3PReload" );
					StartCoroutine( ReloadWeapon() );
				}

				return true;
			}
		}
		return false;
	}

	/// <summary>
	///	a_shooter is the newly assigned shooter: use it's new data and assign the previous gun's data to it for swapping
	/// </summary>
	public void SwitchWeapons( Shooter a_shooter )
	{
		character.SwitchWeapons( a_shooter.character );

		int oldNumberOfShotsAtATime = numberOfShotsAtATime;
		int oldClipSize = clipSize;
		int oldBulletsLeftInClip = bulletsLeftInClip;
		float oldReloadTime = reloadTime;
		float oldShootRange = shootRange;
		float oldTimeBetweenShots = timeBetweenShots;
		bool oldUseShotgunParticles = useShotgunParticles;

		//assign new shooter info
		numberOfShotsAtATime = a_shooter.numberOfShotsAtATime;
		clipSize = a_shooter.clipSize;
		bulletsLeftInClip = a_shooter.bulletsLeftInClip;
		reloadTime = a_shooter.reloadTime;

		reloadWait = new WaitForSeconds( reloadTime );

		shootRange = a_shooter.shootRange;
		timeBetweenShots = a_shooter.timeBetweenShots;
		useShotgunParticles = a_shooter.useShotgunParticles;

		//assign this shooter's old data to new shooter
		a_shooter.numberOfShotsAtATime = oldNumberOfShotsAtATime;
		a_shooter.clipSize = oldClipSize;
		a_shooter.bulletsLeftInClip = oldBulletsLeftInClip;
		a_shooter.reloadTime = oldReloadTime;
		a_shooter.reloadWait = new WaitForSeconds( oldReloadTime );
		a_shooter.shootRange = oldShootRange;
		a_shooter.timeBetweenShots = oldTimeBetweenShots;
		a_shooter.useShotgunParticles = oldUseShotgunParticles;
	}

	protected void Shoot()
	{
		shootWaitTime = timeBetweenShots;

		shooterManager.SpawnMuzzleFlash( !useShotgunParticles, character.projectileSpawnPoint );
		float targetAngle = Mathf.Tan( target.root.rotation.y );

        if ( !( this is Shooter ) )
        {
            AudioController.Play( "Wep_Pistol" );
        }
        else
        {
                if ( useShotgunParticles )
                {
                    AudioController.Play( "Wep_Shotgun" );
                }
                else
                {
                    AudioController.Play( "Wep_TommyGun" );
                }
        }
        for (int i = 0; i < numberOfShotsAtATime; ++i)
        {
            if (ShootModeManager.instance.shootModeStarted && !ShootModeManager.instance.shootModeFinished && !withPlayer)
            {
                target.TakeDamage(ShootModeManager.instance.enemyGunDamage, false);
            }
            else
            {
                target.TakeDamage(damage, false);
            }

			//shoot the enemy
			float xShotOffset = UnityEngine.Random.Range( -shotEndPointVariance, shotEndPointVariance );
			float yShotOffset;
			Vector3 shootEndPoint;
			
			if( targetDirection == TargetDirection.BEHIND )
			{
				yShotOffset = UnityEngine.Random.Range( 0.0f, shotEndPointVariance ); // shoot anywhere from the bottom to half up the back of the car
                float zShotOffset = targetAngle * xShotOffset + targetCollider.size.z * 0.5f; // shoot roughly the back of the car
				shootEndPoint = target.root.TransformPoint( xShotOffset, yShotOffset, zShotOffset );
			}
			else
			{
				yShotOffset = UnityEngine.Random.Range( shotEndPointVariance, 2.0f * shotEndPointVariance ); // shoot anywhere from half up the side to the top of the car

				float xShotPos;
				//if shooting from the left, shoot an angle to the left
				if( targetDirection == TargetDirection.RIGHT )
				{
					xShotPos = targetAngle * xShotOffset - targetCollider.size.x * 0.5f; // shoot roughly the left side of the car
				}
				else
				{
					xShotPos =  targetAngle * xShotOffset + targetCollider.size.x * 0.5f; // shoot roughly the right side of the car
				}

				shootEndPoint = target.root.TransformPoint( xShotPos, yShotOffset, xShotOffset );
			}

			shooterManager.SpawnBulletImpact( !useShotgunParticles, shootEndPoint, Quaternion.LookRotation( character.projectileSpawnPoint.position - shootEndPoint ), target.root );

			bool leavingCarWhenShooting = this is Shooter;

            shooterManager.SpawnBulletTrail(!useShotgunParticles, !leavingCarWhenShooting, (leavingCarWhenShooting ? attachedCar.root.forward * attachedCar.forwardSpeed : Vector3.zero), Quaternion.LookRotation(shootEndPoint - character.projectileSpawnPoint.position), character.projectileSpawnPoint, colliderToIgnore);

            bulletsLeftInClip--;
		}

		if( bulletsLeftInClip <= 0 )
		{
			StartCoroutine( ReloadWeapon() );
		}

		if( hasShootAnimation )
		{
			character.characterAnimator.SetTrigger( "Shoot" );
		}
	}

	protected virtual bool ShootCondition()
	{
		return shootWaitTime < 0.0f;
	}

	private IEnumerator ReloadWeapon()
	{
		reloading = true;

		yield return reloadWait;

		bulletsLeftInClip = clipSize;

		reloading = false; 

		if( !autoShoot && ShootButton.instance.shooting )
		{
			character.characterAnimator.SetBool( "3PShooting", true );
		}
	}

	/// <summary>
	/// chooses the target closest to the located location of the shooter
	/// </summary>
	private void ChooseTarget()
	{
		target = null;
		bool facing = false;

		if( withPlayer )
		{
			foreach( EnemyCar enemy in enemyManager.enemies )
			{
				if( FacingTarget( enemy ) )
				{
					facing = true;
					if( InRange( enemy ) )
					{
						target = enemy;
						targetCollider = target.GetComponent<BoxCollider>();
						break;
					}
				}
			}
		}
		else if( FacingTarget( player ) )
		{
			facing = true;
			if( InRange( player ) )
			{
				target = player;
				targetCollider = target.GetComponent<BoxCollider>();
			}
		}

		OnTargetSelected( facing );

		if( target != null )
		{
			waitingForTarget = false;
			return;
		}
	}

	protected virtual void OnTargetSelected( bool a_facingTarget )
	{
		
	}

	public virtual void BumpShooter( float a_forceNormalized, BumpDirection a_direction)
	{

	}

	private IEnumerator WaitForTarget() 
    {
		while( target == null )
        {
            yield return targetWait;


			if( !autoShoot )
			{
				break;
			}

            ChooseTarget();
        }
    }

	//uses coordinates and assumes forward is negative z, left is negative x
	private bool FacingTarget( BaseCar a_target )
	{
		Vector3 toVec = a_target.root.position - directionCheckPoint.position;

		//first check which axis is larges
		if( Mathf.Abs( toVec.z ) > Mathf.Abs( toVec.x ) )
		{
			//were a back shooter, so check here
			if( targetDirection == TargetDirection.BEHIND )
			{
				float atan2Result = Mathf.Atan2( toVec.z, toVec.x );

				//atan2result is negative for behind the shooter
				if( atan2Result < -Mathf.PI / 2.0f + maxShootAngle && atan2Result > -Mathf.PI / 2.0f - maxShootAngle)
				{
					return true;
				}
			}
		}
		else //on the x axis
		{
			//shooting from the left/right means not terminating for is z axis = -1
			if( targetDirection == TargetDirection.BEHIND )
			{
				return false;
			}
			else
			{
				//if our vector to target is on the or the left, we need to see if we are shooting left from the right or left from the left
				if( toVec.x > 0.0f )
				{
					//arc tan of 0.0f or pi is going to the right, unless z is negative
					if( targetDirection == TargetDirection.RIGHT )
					{
						float atan2Result = Mathf.Atan2( toVec.z, toVec.x );

						if( atan2Result < maxShootAngle && atan2Result > -maxShootAngle )
						{
							return true;
						}
					}
				}
				else
				{
					//if shoot to the left
					if( targetDirection == TargetDirection.LEFT )
					{
						float atan2Result = Mathf.Atan2( toVec.z, toVec.x );

						//pi is going in the left direction, but we need to take into consideration whether or not z is postie or negative
						if( atan2Result < -Mathf.PI + maxShootAngle || atan2Result > Mathf.PI - maxShootAngle )
						{
							return true;
						}
					}
				}
			}
		}	

		return false;
	}

	private bool InRange( BaseCar a_target )
	{
		Vector3 toVec = a_target.root.position - directionCheckPoint.position;

		return ( Mathf.Abs( toVec.x ) < shootRange && Mathf.Abs( toVec.z ) < shootRange );
	}
}
