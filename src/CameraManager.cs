/*
 * Drives the chase camera. Once the game has started, each frame it eases toward a chase point.
 * With the aim point off, the chase point follows the player at a fixed offset; with it on, the
 * camera also turns toward the aim point. Scene presets fade sky colour, fog colour and fog
 * distances over time, and a new fade replaces any running one. Other coroutines move the chase
 * point to a turn point, or back to its start offset with the start rotation. Start sets the
 * static instance and caches the player root, so callers need it to have run.
 */
using System.Collections;

using UnityEngine;

public class CameraManager : MonoBehaviour
{
	public Transform chasePoint;
	public Transform aimPoint;

	public Transform leftTurnPoint;
	public Transform rightTurnPoint;

	[Space( 10.0f )]
	public float cityFogNear = 100.0f;
	public float cityFogFar = 0.05f;

	public Color cityVignetteColor;
	public Color cityGlowColor;
	public Color cityFogColor;
	public Color citySkyColor;

	[Space( 10.0f )]
	public float bridgeFogNear = 100.0f;
	public float bridgeFogFar;

	public Color bridgeVignetteColor;
	public Color bridgeGlowColor;
	public Color bridgeFogColor;
	public Color bridgeSkyColor;

	[Space( 10.0f )]
	public float forestFogNear = 100.0f;
	public float forestFogFar;

	public Color forestVignetteColor;
	public Color forestGlowColor;
	public Color forestFogColor;
	public Color forestSkyColor;

	[HideInInspector]
	public bool gameStarted;

	[HideInInspector]
	public bool gameFinished;

	public float cameraSpeed = 20.0f;
	public bool useAimPoint;
	public float useAimPointLerpInverseSpeed = 0.2f;
	/// <summary>
	/// Reciprocal of cameraSpeed, kept in step by SetCameraSpeed and ResetCameraSpeed; a speed of
	/// zero makes it infinite.
	/// </summary>
	private float invCameraSpeed;
	private float initialCameraSpeed;

	private Quaternion initialRotation;

	[Space( 10.0f )]
	private Vector3 chasePointInitialOffset;

	private Coroutine speedBoostFoVChangeRoutine;

	private Transform player;

	public static CameraManager instance;

	[HideInInspector]
	public Camera mainCamera;

	void Awake()
	{
		mainCamera = transform.GetComponent<Camera>();
	}

	// Start is called before the first frame update
	void Start()
    {
		instance = this;

		invCameraSpeed = 1.0f / cameraSpeed;

		initialCameraSpeed = cameraSpeed;
		
		initialRotation = transform.rotation;
		chasePointInitialOffset = chasePoint.localPosition;

		player = Player.instance.root;
	}

    // Update is called once per frame
    void Update()
    {
		if( !gameStarted )
		{
			return;
		}

		// Frame-rate independent easing: each second closes all but invCameraSpeed of the gap.
		// With speed 20, one second closes 95%, and one frame at 60 fps closes 1 - (1/20)^(1/60) ≈
		// 4.9%.
		float lerpValue = 1.0f - Mathf.Pow( invCameraSpeed, Time.deltaTime );
		transform.position = Vector3.Lerp( transform.position, chasePoint.position, lerpValue );

		if( useAimPoint )
		{
			// Same easing for rotation: useAimPointLerpInverseSpeed is the fraction of the turn
			// still left after one second, 0.2 by default.
			transform.rotation = Quaternion.Slerp( transform.rotation, Quaternion.LookRotation( aimPoint.position - transform.position ), 1.0f - Mathf.Pow( useAimPointLerpInverseSpeed, Time.deltaTime ) );
		}
		else
		{
			//camera should follow player directly from back to front
			if( !gameFinished )
			{
				// Only this path tracks the player, so in aim mode the chase point stays where
				// other code puts it.
				chasePoint.position = player.position + chasePointInitialOffset;
			}
		}
    }

	public void SetCitySceneColors(float duration)
	{
		SetSceneColors( citySkyColor, cityFogColor, cityFogNear, cityFogFar, duration );
	}

	public void SetBridgeSceneColors(float duration)
	{
		SetSceneColors( bridgeSkyColor, bridgeFogColor, bridgeFogNear, bridgeFogFar, duration );
	}

	public void SetForestSceneColors(float duration)
	{
		SetSceneColors( forestSkyColor, forestFogColor, forestFogNear, forestFogFar, duration );
	}

	public void SetSceneColors(Color skyColor, Color fogColor, float fogNear, float fogFar, float duration)
	{
		// Stopping the running fade first keeps two fades from writing the render settings at
		// once; the new fade starts from the current, possibly half-faded values.
		if( transitionCoroutine != null )
			StopCoroutine( transitionCoroutine );
		transitionCoroutine = LerpSceneColors( skyColor, fogColor, fogNear, fogFar, duration );
		StartCoroutine( transitionCoroutine );
	}

	// SEPARATE CORE COLOR LERPS
	private IEnumerator transitionCoroutine = null;

	private IEnumerator LerpSceneColors( Color skyColor, Color fogColor, float fogNear, float fogFar, float duration )
	{
		// A duration of zero or less skips the loop and applies the targets at once.
		float targetTime = Time.fixedTime + duration;
		float progress = 0f;

		Color startSkyColor = mainCamera.backgroundColor;
		Color startFogColor = RenderSettings.fogColor;
		float startFogNear = RenderSettings.fogStartDistance;
		float startFogFar = RenderSettings.fogEndDistance;


		while ( Time.fixedTime < targetTime )
		{
			// Progress runs from 1 down to 0, so each Lerp goes from target to start. With
			// duration 2, at 0.5 s in progress is 0.75, which is a quarter of the way to the
			// targets.
			progress = ( targetTime - Time.fixedTime ) / duration;

			mainCamera.backgroundColor = Color.Lerp( skyColor, startSkyColor, progress );
			RenderSettings.fogColor = Color.Lerp( fogColor, startFogColor, progress );
			RenderSettings.fogStartDistance = Mathf.Lerp( fogNear, startFogNear, progress );
			RenderSettings.fogEndDistance = Mathf.Lerp( fogFar, startFogFar, progress );

			yield return null;
		}

		// Lands exactly on the targets, which the loop can stop short of.
		mainCamera.backgroundColor = skyColor;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogStartDistance = fogNear;
		RenderSettings.fogEndDistance = fogFar;

		yield return null;
	}

	/// <summary>
	/// sets the camera follow speed
	/// </summary>
	public void SetCameraSpeed( float a_cameraSpeed )
	{
		cameraSpeed = a_cameraSpeed;
		invCameraSpeed = 1.0f / cameraSpeed;
	}

	public void ResetCameraSpeed()
	{
		cameraSpeed = initialCameraSpeed;
		invCameraSpeed = 1.0f / cameraSpeed;
	}

	//Stop using aim point and return to straight look

	public void LerpToNoAimPoint( float a_duration = 0 )
	{
		useAimPoint = false;

		// Zero picks the fixed half-second blend; any other value blends over that many seconds.
		if( a_duration == 0.0f )
		{
			this.StartCoroutine( LerpToNoAimPointCoroutine() );
		}
		else
		{
			StartCoroutine( LerpToNoAimPointWithDurationCoroutine( a_duration ) );
		}
	}

	
	/// <summary>
	/// Blends the chase offset and rotation back to their start values over about half a second,
	/// since progress grows by twice the frame time, then snaps both exactly.
	/// </summary>
	private IEnumerator LerpToNoAimPointCoroutine()
	{
		Vector3 chasePointOffset = chasePoint.localPosition;
		Quaternion aimPointRotation = transform.rotation;

		for( float progress = 0.0f; progress < 1.0f; progress += Time.deltaTime * 2.0f )
		{
			chasePoint.localPosition = Vector3.Lerp( chasePointOffset, chasePointInitialOffset, progress );
			transform.rotation = Quaternion.Slerp( aimPointRotation, initialRotation, progress );

			yield return null;
		}

		chasePoint.localPosition = chasePointInitialOffset;

		transform.rotation = initialRotation;
	}

	private IEnumerator LerpToNoAimPointWithDurationCoroutine( float a_duration )
	{
		Vector3 chasePointOffset = chasePoint.localPosition;
		Quaternion aimPointRotation = transform.rotation;

		for( float progress = 0.0f; progress < 1.0f; progress += Time.deltaTime / a_duration )
		{
			chasePoint.localPosition = Vector3.Lerp( chasePointOffset, chasePointInitialOffset, progress );

			//to make camera rotate faster
			if( progress < 0.5f)
			{
				// Rotation is done by the halfway point, because progress * 2 reaches 1 at
				// progress 0.5; the assignment after the loop sets it exactly.
				transform.rotation = Quaternion.Lerp( aimPointRotation, initialRotation, progress * 2.0f );
			}

			yield return null;
		}

		chasePoint.localPosition = chasePointInitialOffset;

		transform.rotation = initialRotation;
	}

	public void LerpAimPointToSide( bool a_leftSide, float a_lerpDuration )
	{
		StartCoroutine( LerpAimPointToSideCoroutine( a_leftSide, a_lerpDuration ) );
	}

	private IEnumerator LerpAimPointToSideCoroutine(bool a_leftSide, float a_lerpDuration)
	{
		Vector3 chasePointOffset = chasePoint.localPosition;

		// True picks leftTurnPoint and false picks rightTurnPoint; only its local offset is used.
		Transform lerpPoint = a_leftSide ? leftTurnPoint : rightTurnPoint;

		Vector3 lerpPointOffset = lerpPoint.localPosition;

		for( float progress = 0.0f; progress < a_lerpDuration; progress += Time.deltaTime )
		{
			// With a 0.5 s duration, a frame 0.25 s in puts the chase point halfway to the turn
			// offset.
			chasePoint.localPosition = Vector3.Lerp( chasePointOffset, lerpPointOffset, progress / a_lerpDuration );

			yield return null;
		}
	}
}
