/*
 * Builds an endless road ahead of the player from pooled segments, turns the whole world around
 * the player when a side road is taken, runs a timed bridge sequence into forest track, and ends
 * the round once a forest timer runs out. Start fills six inactive pools, one per width and forest
 * flag. AddNewTrackSegment takes pieces from those pools or instantiates bridge, intersection and
 * forest pieces, and RemoveOldTrackSegment retires them. Update drives the timers, spawning,
 * removal and swipe arrows. AddSideTrackSegment starts RotateExistingTracks, which swings
 * everything 90 degrees and makes the side road the live road. Most query methods look only at
 * segments whose yaw is within 3 degrees of zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class RoadManager : MonoBehaviour {

	/// <summary>
	/// Prefabs for the pools; Start makes one inactive copy of each, so a pool holds one instance
	/// per prefab of that width and forest type.
	/// </summary>
	public GameObject[] trackSegments;
	/// <summary>
	/// A pool entry is removed while its segment is on the road and added back when the segment is
	/// retired.
	/// </summary>
	List<GameObject> normalTrackSegments;
	List<GameObject> thinTrackSegments;
	List<GameObject> extraThinTrackSegments;
	List<GameObject> forestTrackSegments;
	List<GameObject> forestThinTrackSegments;
	List<GameObject> forestExtraThinTrackSegments;

    public GameObject thinTIntersectionSegment;
    public GameObject bridgeStartSegment;
	public GameObject bridgeMiddleSegment;
	public GameObject bridgeEndSegment;
	TrackSegment spawnedBridgeEndSegment;
	TrackSegment spawnedBridgeStartSegment;

	public GameObject firstForestSegment;

	/// <summary>
	/// Ordered from oldest (index 0, behind the player) to newest (last, furthest ahead). Update
	/// removes from the front and AddNewTrackSegment appends at the end.
	/// </summary>
	[HideInInspector]
	public List<TrackSegment> existingTrackSegments;
	/// <summary>
	/// Outward offset added to the track border by the stop-turning queries.
	/// </summary>
	public float stopTurningWidth;
	/// <summary>
	/// Outward offset added to the track border by the collision queries.
	/// </summary>
	public float collisionDistance;
	/// <summary>
	/// A segment is added when the newest segment's front is less than this distance ahead of the
	/// player.
	/// </summary>
	public float spawnDistance;
	/// <summary>
	/// The oldest segment is retired once the player is more than this distance past its front.
	/// </summary>
	public float removeDistance;
	/// <summary>
	/// Once timeInForestBeforeEnd falls below this, every new piece is a copy of
	/// firstForestSegment.
	/// </summary>
	public float timeBeforeGameEndToSpawnOnlyStraightForests = 10f;
	public float obstacleEdgeWidth;
	public List<float> widthTypeWidths;
	/// <summary>
	/// Counted down once per piece after the bridge start; reset to the initial value on every
	/// turn.
	/// </summary>
	public int numberOfBridgeChunksToSpawn;
	int initialNumberOfBridgeChunksToSpawn;
	/// <summary>
	/// Counts down while the game runs; once negative, the next spawn begins the bridge sequence.
	/// </summary>
	public DifficultyVariableFloat timeBeforeBridge;

	bool spawnBridgeNext;
	bool bridgeSpawnFinished;
	bool spawnFirstForestSegment;
	public bool bridgeSpawnStarted { get; private set; }

	[HideInInspector]
	public bool isTurning;
	/// <summary>
	/// Number of pieces chained after the first side-road piece when a turn begins.
	/// </summary>
	public int extraTrackChunksToSpawnDuringTurn = 2;

	public float playerDistanceFromCornerToSwipe = 5f;
	/// <summary>
	/// Counts down only after the bridge end has been placed; FinishGame runs when it drops below
	/// zero.
	/// </summary>
	public DifficultyVariableFloat timeInForestBeforeEnd;

	public static RoadManager instance;
	public float postTurnDestroyTrackDelay = 1f;

	/// <summary>
	/// Cached once in Start, so changing postTurnDestroyTrackDelay afterwards has no effect.
	/// </summary>
	WaitForSeconds postTurnDestroyTrackWait;
	public Light directionalLight;
	Transform player;
	CameraManager cameraManager;
	ShootModeManager shootManager;
	/// <summary>
	/// Makes FinishGame run once and stops any further retiring of segments.
	/// </summary>
	bool gameFinished;
	/// <summary>
	/// The first segment removed is only deactivated, not returned to a pool.
	/// </summary>
	bool removedFirstSegment;

	void Start() {
		instance = this;

		// Kept so every turn can restore the bridge chunk count.
		initialNumberOfBridgeChunksToSpawn = numberOfBridgeChunksToSpawn;
		player = GameObject.FindGameObjectWithTag("Player").transform.root;
		cameraManager = Camera.main.GetComponent<CameraManager>();
		shootManager = ShootModeManager.instance;

		postTurnDestroyTrackWait = new WaitForSeconds(postTurnDestroyTrackDelay);

		normalTrackSegments = new List<GameObject>();
		thinTrackSegments = new List<GameObject>();
		extraThinTrackSegments = new List<GameObject>();
		forestTrackSegments = new List<GameObject>();
		forestThinTrackSegments = new List<GameObject>();
		forestExtraThinTrackSegments = new List<GameObject>();

		// Each prefab is instantiated once, deactivated and sorted by width and forest flag. A
		// width outside the three cases is not pooled.
		foreach (GameObject segment in trackSegments) {
			GameObject newSegment = Instantiate(segment);
			newSegment.SetActive(false);
			TrackSegment track = newSegment.GetComponent<TrackSegment>();
			switch (track.width) {
				case TrackSegment.WidthType.NORMAL:
					if (track.forest) {
						forestTrackSegments.Add(newSegment);
					} else {
						normalTrackSegments.Add(newSegment);
					}
					break;
				case TrackSegment.WidthType.THIN:
					if (track.forest) {
						forestThinTrackSegments.Add(newSegment);
					} else {
						thinTrackSegments.Add(newSegment);
					}
					break;
				case TrackSegment.WidthType.EXTRA_THIN:
					if (track.forest) {
						forestExtraThinTrackSegments.Add(newSegment);
					} else {
						extraThinTrackSegments.Add(newSegment);
					}
					break;
			}
		}

	}

	/// <summary>
	/// Assumes the road is never empty; an empty list throws.
	/// </summary>
	TrackSegment NewestChunk() {
		return existingTrackSegments[existingTrackSegments.Count - 1];
	}

	/// <summary>
	/// Each frame: bridge timer, retiring old track, swipe arrows, shoot-mode check, spawning
	/// ahead, then the forest end timer.
	/// </summary>
	void Update() {
		if (Player.instance.gameStarted) {
			// spawnBridgeNext is set again every frame while the timer stays negative.
			// AddNewTrackSegment ignores it once bridgeSpawnFinished is true.
			timeBeforeBridge.value -= Time.deltaTime;
			if (timeBeforeBridge.value < 0) {
				spawnBridgeNext = true;
			}
		}

		float playerCurrentLocation = player.root.position.z;
		// During a turn animation no track is retired and the arrows are not refreshed.
		if (!Player.instance.animationPlaying && !Player.instance.isDead) {
			// At most one segment is retired per frame. For example, with removeDistance 20,
			// player z 150 and front z 125, the gap of 25 exceeds 20, so it is removed.
			if (playerCurrentLocation - existingTrackSegments[0].FrontZ > removeDistance) {
				RemoveOldTrackSegment();
			}

			if (Player.instance.gameStarted && !Player.instance.isDead) {
				bool showLeftArrow = false;
				bool showRightArrow = false;

				bool showInLeftArrow = false;
				bool showInRightArrow = false;

				for (int i = 0; i < existingTrackSegments.Count; i++) {
					// Euler yaw lies in 0..360, so forward-facing means below 3 or above 357. A
					// side road at yaw 90 is skipped; one at 358 is kept.
					if (Mathf.Abs(existingTrackSegments[i].transform.rotation.eulerAngles.y) > 3 && existingTrackSegments[i].transform.rotation.eulerAngles.y < 357) {
						continue;
					}
					// Segments wholly behind the player cannot offer a turn.
					if (player.position.z > existingTrackSegments[i].FrontZ) {
						continue;
					}
					// The return value lights that side's swipe arrow; the out flag lights that
					// side's turn-ahead arrow.
					foreach (TrackSegment.ConnectionPoint point in existingTrackSegments[i].connectionPoints) {
						bool turnAhead;
						if (point.CanPointTurn(player.position, out turnAhead)) {
							if (point.onLeft) {
								showLeftArrow = true;
							} else {
								showRightArrow = true;
							}
						}

						if (turnAhead) {
							if (point.onLeft) {
								showInLeftArrow = true;
							} else {
								showInRightArrow = true;
							}
						}
					}
				}

				// Every arrow is either shown or removed each frame, so it always matches this
				// frame's scan.
				if (showLeftArrow) {
					SwipeIndicator.instance.DisplayIndicator(true);
				} else {
					SwipeIndicator.instance.RemoveIndicator(true);
				}
				if (showRightArrow) {
					SwipeIndicator.instance.DisplayIndicator(false);
				} else {
					SwipeIndicator.instance.RemoveIndicator(false);
				}
				if (showInLeftArrow) {
					SwipeIndicator.instance.DisplayTurnAheadIndicator(true);
				} else {
					SwipeIndicator.instance.RemoveTurnAheadIndicator(true);
				}
				if (showInRightArrow) {
					SwipeIndicator.instance.DisplayTurnAheadIndicator(false);
				} else {
					SwipeIndicator.instance.RemoveTurnAheadIndicator(false);
				}
			}
		} else {
			if (Player.instance.isDead) {
				SwipeIndicator.instance.RemoveIndicator(true);
				SwipeIndicator.instance.RemoveIndicator(false);

				SwipeIndicator.instance.RemoveTurnAheadIndicator(true);
				SwipeIndicator.instance.RemoveTurnAheadIndicator(false);
			}
		}

		// The bridge start must carry a ShootModeTrackSegment, or this cast throws.
		if (bridgeSpawnStarted) {
			shootManager.CheckForStartShootMode((ShootModeTrackSegment) spawnedBridgeStartSegment);
		}
		TrackSegment lastSegment = NewestChunk();
		// At most one piece is added per frame, and none after a dead-end piece (killAtEnd) or
		// while the newest piece is still rotated.
		if (lastSegment.FrontZ-playerCurrentLocation < spawnDistance && !lastSegment.killAtEnd) {
			if (Mathf.Abs(lastSegment.transform.rotation.eulerAngles.y) < 3 || lastSegment.transform.rotation.eulerAngles.y > 357) {
				AddNewTrackSegment();
			}
		}

		if (bridgeSpawnFinished) {
			timeInForestBeforeEnd.value -= Time.deltaTime;
			if (timeInForestBeforeEnd.value < 0f) {
				FinishGame();
			}
		}
	}

	void FinishGame() {
		// The guard keeps repeated calls from Update (the timer stays negative) from starting the
		// fade again.
		if (!gameFinished) {
			gameFinished = true;
			// Setting the limit to zero stops new enemies, so the wait in FadeOutGame can finish.
			EnemyManager.instance.maxEnemiesAtOnce.value = 0;
			StartCoroutine(FadeOutGame());
		}
	}

	IEnumerator FadeOutGame() {
		WaitForSeconds newWait = new WaitForSeconds(1f);
		// Polls once per second until every enemy is gone.
		while (EnemyManager.instance.enemies.Count > 0) {
			yield return newWait;
		}
		// Distance pay is the product of both multipliers and the player's z, truncated. For
		// example, 0.5 × 2 × 300.7 = 300.7, which pays 300.
		CashManager.instance.AddCash((int) (DistanceUI.instance.distanceMultiplier * Player.instance.cashDistanceMultiplier * Player.instance.root.position.z));
		CashManager.instance.AddCash(CashManager.instance.levelCompleteCashGain.value);
		ExperienceManager.instance.AddExperience(ExperienceManager.instance.levelCompleteExperienceGain.value);

		CameraManager.instance.chasePoint.parent = null;
		CameraManager.instance.gameFinished = true;
		// The 2.5 second fade matches the wait in DisplayEndOfRound, so the end panel appears once
		// the screen is black.
		ScreenCover.Instances[(int)ScreenCoverIDs.Main].FadeOn(2.5f, Color.black);
		Player.instance.inputEnabled = false;
		StartCoroutine(DisplayEndOfRound());
	}

	IEnumerator DisplayEndOfRound() {
		yield return new WaitForSeconds(2.5f);
		PanelManager.Instance.SwitchToScreen(PanelID.HUD, PanelID.EOR);
		EndOfRound.instance.GameFinished(false);
	}

	/// <summary>
	/// Picks, across all segments, the connection point on the requested side closest to the player
	/// in z. For example, with points at z 100 and 130 and the player at 120, the point at 130 (10
	/// away) wins. With no matching point, no turn starts.
	/// </summary>
	public void AddSideTrackSegment(bool a_right) {
		TrackSegment.ConnectionPoint nodeToTurnOn = null;
		float closestDistance = Mathf.Infinity;
		for (int i = 0; i < existingTrackSegments.Count; i++) {
			foreach (TrackSegment.ConnectionPoint nodePoint in existingTrackSegments[i].connectionPoints) {
				// a_right true skips left points, so only right-side points are kept.
				if (nodePoint.onLeft == a_right) {
					continue;
				}
				float distance = Mathf.Abs(nodePoint.point.position.z - player.position.z);
				if (distance < closestDistance) {
					closestDistance = distance;
					nodeToTurnOn = nodePoint;
				}
			}

		}
		if (nodeToTurnOn == null) {
			Debug.LogError("Invalid node swiped to!");
			return;
		}
		StartCoroutine(RotateExistingTracks(nodeToTurnOn));
	}

	IEnumerator RotateExistingTracks(TrackSegment.ConnectionPoint a_connectPoint) {
		isTurning = true;
		AudioController.Play("Player_TurnCorner", player);
		SwipeIndicator.instance.RemoveIndicator(!a_connectPoint.onLeft);

		// Turning off a road whose bridge has begun abandons it. The bridge is retried after 5
		// seconds; bridgeSpawnFinished is left as it was.
		if (bridgeSpawnStarted) {
			timeBeforeBridge.value = 5f;
			bridgeSpawnStarted = false;
			spawnBridgeNext = false;
		}

		numberOfBridgeChunksToSpawn = initialNumberOfBridgeChunksToSpawn;
		List<GameObject> trackTypesToSpawn = GetTrackList(a_connectPoint.width, a_connectPoint.trackSegment.forest);
		// Random.Range with floats can return its maximum, so subtracting 0.0001 before flooring
		// keeps the index in range. With 4 entries the value lies in 0..3.9999, giving 0 to 3.
		int trackSegmentToSpawn = Mathf.FloorToInt(Random.Range(0f, trackTypesToSpawn.Count - 0.0001f));

		// The piece is yawed opposite to the world rotation below, so after the ±90 degree swing
		// it faces forward (yaw 0).
		Quaternion spawnRotation = a_connectPoint.onLeft ? Quaternion.Euler(0f, -90f, 0f) : Quaternion.Euler(0f, 90f, 0f);
		List<TrackSegment> spawnedSegments = new List<TrackSegment>();
		spawnedSegments.Add(trackTypesToSpawn[trackSegmentToSpawn].GetComponent<TrackSegment>());
		spawnedSegments[0].transform.position = a_connectPoint.point.position;
		spawnedSegments[0].transform.rotation = spawnRotation;
		trackTypesToSpawn[trackSegmentToSpawn].SetActive(true);
		trackTypesToSpawn.RemoveAt(trackSegmentToSpawn);
		// Passing the previous piece makes AddNewTrackSegment chain onto it without touching
		// existingTrackSegments. The chain stops early after a dead-end piece.
		for (int i = 0; i < extraTrackChunksToSpawnDuringTurn; i++) {
			if (!spawnedSegments[i].killAtEnd) {
				spawnedSegments.Add(AddNewTrackSegment(spawnedSegments[i]));
			} else {
				break;
			}
		}

		// Hands the player and enemies over to the turn animation; they are handed back after the
		// loop.
		Player.instance.animationPlaying = true;
		Player.instance.useWheelGrounding = false;
		Player.instance.useWheelSpin = false;
		Player.instance.useWheelTurning = false;
		foreach (EnemyCar enemy in EnemyManager.instance.enemies) {
			enemy.animationPlaying = true;
		}
		
		Player.instance.SetWheelSpinActive(true);
		Player.instance.bodyAnimator.SetTrigger(a_connectPoint.onLeft ? "Turn_Left" : "Turn_Right");
		Player.instance.timeSinceTurning = 0f;
		float progress = 0f;
		float angleProgress = 0f;
		float angleMultiplier = a_connectPoint.onLeft ? 1 : -1;
		cameraManager.useAimPoint = true;
		cameraManager.aimPoint.position = player.root.position;
		a_connectPoint.SpawnTurnSpline();
		a_connectPoint.spawnedTurnSpline.SetInitialNodesToPos(player.position);
		cameraManager.LerpAimPointToSide(a_connectPoint.onLeft, a_connectPoint.transitionDuration/2f);
		Spline moveSpline = a_connectPoint.spawnedTurnSpline.moveSpline;
		// Each frame turns the world by 90 × dt / duration; with a 1 s turn and dt 0.02 that is
		// 1.8 degrees. The player follows the move spline at the same fraction and looks 0.1
		// further along it.
		while (progress < a_connectPoint.transitionDuration) {
			progress += Time.deltaTime;
			float angleAdd = 90f * (Time.deltaTime / a_connectPoint.transitionDuration);
			angleProgress += angleAdd;
			RotateWorld(spawnedSegments, angleAdd * angleMultiplier);
			player.root.position = moveSpline.GetPositionOnSpline(progress / a_connectPoint.transitionDuration);
			player.root.LookAt(moveSpline.GetPositionOnSpline((progress / a_connectPoint.transitionDuration) + 0.1f));
			cameraManager.aimPoint.position = Player.instance.turnAimPoint.position;
			yield return null;
		}
		cameraManager.aimPoint.SetParent(cameraManager.chasePoint);
		// Rotates by the leftover so the total is exactly 90. If the frames summed to 89.4, this
		// adds 0.6; an overshoot gives a negative correction.
		RotateWorld(spawnedSegments, (90f - angleProgress) * angleMultiplier);
		cameraManager.LerpToNoAimPoint();
		// The old road becomes the destroy list and the new side road becomes the live road,
		// oldest piece first.
		List<TrackSegment> tracksToDestroy = new List<TrackSegment>();
		tracksToDestroy.AddRange(existingTrackSegments);
		existingTrackSegments.Clear();
		existingTrackSegments.AddRange(spawnedSegments);
		// Z extents and splines are refreshed after rotation, because the queries below read them
		// in world space.
		foreach (TrackSegment track in existingTrackSegments) {
			track.UpdateZPositions();
			track.UpdateSplines();
		}

		Player.instance.animationPlaying = false;
		Player.instance.useWheelGrounding = true;
		Player.instance.useWheelSpin = true;
		Player.instance.useWheelTurning = true;
		// RoadRoughness is 1 only for THIN roads, 0 for every other width.
		Player.instance.bodyAnimator.SetFloat("RoadRoughness", a_connectPoint.width == TrackSegment.WidthType.THIN ? 1f : 0f);

		EnemyManager.instance.RemoveAllEnemies();
		EnemyManager.instance.RemoveAllObstacleCars();
		// Cleared before the wait, so the old track stays visible for postTurnDestroyTrackDelay
		// after the turn ends.
		isTurning = false;
		yield return postTurnDestroyTrackWait;
		// Shoot-mode pieces are destroyed. All others, including instantiated ones, join the pool
		// of their width and forest type.
		foreach (TrackSegment track in tracksToDestroy) {
			if (track is ShootModeTrackSegment) {
				Destroy(track.gameObject);
			} else {
				track.gameObject.SetActive(false);
				GetTrackList(track.width, track.forest).Add(track.gameObject);
			}
			// Runs once per old track and removes the arrow on the side that was turned.
			SwipeIndicator.instance.RemoveIndicator(a_connectPoint.onLeft);
		}
	}

	/// <summary>
	/// Rotates all track, cars, enemies and the light about the vertical axis through the player,
	/// so the player stays fixed while the world turns.
	/// </summary>
	void RotateWorld(List<TrackSegment> a_newSideRoads, float a_angle) {
		foreach (TrackSegment track in existingTrackSegments) {
			track.transform.RotateAround(player.position, Vector3.up, a_angle);
		}

		foreach (ObstacleCar car in EnemyManager.instance.obstacleCars) {
			car.root.RotateAround(player.position, Vector3.up, a_angle);
			// Obstacle cars have their own track angle reset on every rotation step.
			car.trackTurnAngle = 0f;
		}

		foreach (EnemyCar enemy in EnemyManager.instance.enemies) {
			enemy.root.RotateAround(player.position, Vector3.up, a_angle);
		}

		foreach (TrackSegment track in a_newSideRoads) {
			track.transform.RotateAround(player.position, Vector3.up, a_angle);
			track.UpdateZPositions();
		}
		a_newSideRoads[0].UpdateZPositions();
		// Rotating the light with the world keeps the lighting unchanged relative to the road.
		directionalLight.transform.RotateAround(player.position, Vector3.up, a_angle);
	}

	/// <summary>
	/// With no argument it attaches to the newest piece and appends to existingTrackSegments. With
	/// an argument it attaches after that piece, and the caller keeps the result. Choice order:
	/// bridge sequence, first forest piece, straight forest near the end, then a random pooled
	/// piece.
	/// </summary>
	TrackSegment AddNewTrackSegment(TrackSegment a_lastSegment = null) {
		TrackSegment lastSegment;
		if (a_lastSegment == null) {
			lastSegment = existingTrackSegments[existingTrackSegments.Count - 1];
		} else {
			lastSegment = a_lastSegment;
		}
		// Each piece starts at the last node of the previous piece's left spline and copies its
		// rotation.
		Vector3 spawnPos = lastSegment.leftSpline.splineNodesArray[lastSegment.leftSpline.splineNodesArray.Count - 1].Position;
		// The first call places the bridge start. Later calls decrement the count and place
		// middles until it reaches zero, then the end. A count of 3 gives middle, middle, end.
		if (spawnBridgeNext && !bridgeSpawnFinished) {
			if (bridgeSpawnStarted) {
				numberOfBridgeChunksToSpawn--;
				if (numberOfBridgeChunksToSpawn <= 0) {
					spawnBridgeNext = false;
					bridgeSpawnFinished = true;
					GameObject newTrack = Instantiate(bridgeEndSegment);
					TrackSegment newTrackSegment = newTrack.GetComponent<TrackSegment>();
					newTrack.transform.position = spawnPos;
					newTrack.transform.rotation = lastSegment.transform.rotation;
					if (a_lastSegment == null) {
						existingTrackSegments.Add(newTrackSegment);
					}
					// From here the field refers to the live end instance rather than the prefab.
					bridgeEndSegment = newTrack;
					spawnedBridgeEndSegment = newTrackSegment;
					// The piece after the bridge end is the first forest piece.
					spawnFirstForestSegment = true;
					return newTrackSegment;
				}

				GameObject newBridge = Instantiate(bridgeMiddleSegment);
				TrackSegment newBridgeSegment = newBridge.GetComponent<TrackSegment>();
				newBridge.transform.position = spawnPos;
				newBridge.transform.rotation = lastSegment.transform.rotation;
				if (a_lastSegment == null) {
					existingTrackSegments.Add(newBridgeSegment);
				}
				return newBridgeSegment;
			}

		

			// A bridge cannot start from a non-NORMAL road. A thin T intersection is placed
			// instead, and spawnBridgeNext stays set, so the bridge is tried again on a later
			// spawn.
			if (lastSegment.width != TrackSegment.WidthType.NORMAL) {
				GameObject newIntersection = Instantiate(thinTIntersectionSegment);
				TrackSegment newTrackSegment = newIntersection.GetComponent<TrackSegment>();
				newIntersection.transform.position = spawnPos;
				newIntersection.transform.rotation = lastSegment.transform.rotation;
				newTrackSegment.UpdateZPositions();
				if (a_lastSegment == null) {
					existingTrackSegments.Add(newTrackSegment);
				}
				return newTrackSegment;
			}

			GameObject newBridgeStart = Instantiate(bridgeStartSegment);
			spawnedBridgeStartSegment = newBridgeStart.GetComponent<TrackSegment>();
			newBridgeStart.transform.position = spawnPos;
			newBridgeStart.transform.rotation = lastSegment.transform.rotation;
			if (a_lastSegment == null) {
				existingTrackSegments.Add(spawnedBridgeStartSegment);
			}
			// From now on Update passes this piece to the shoot manager each frame.
			bridgeSpawnStarted = true;
			return spawnedBridgeStartSegment;
		}

		if (spawnFirstForestSegment) {
			spawnFirstForestSegment = false;
			GameObject newSegment = Instantiate(firstForestSegment);
			TrackSegment newTrackSegment = newSegment.GetComponent<TrackSegment>();
			newSegment.transform.position = spawnPos;
			newSegment.transform.rotation = lastSegment.transform.rotation;
			if (a_lastSegment == null) {
				existingTrackSegments.Add(newTrackSegment);
			}
			return newTrackSegment;
		}

		// Checked on every spawn, whether or not the bridge has finished.
		if (timeInForestBeforeEnd.value < timeBeforeGameEndToSpawnOnlyStraightForests) {
			GameObject newSegment = Instantiate(firstForestSegment);
			TrackSegment newTrackSegment = newSegment.GetComponent<TrackSegment>();
			newSegment.transform.position = spawnPos;
			newSegment.transform.rotation = lastSegment.transform.rotation;
			if (a_lastSegment == null) {
				existingTrackSegments.Add(newTrackSegment);
			}
			return newTrackSegment;
		} 

		// A random piece keeps the previous piece's width and forest class; the class only changes
		// through special pieces or turns.
		List<GameObject> trackTypes = GetTrackList(lastSegment.width, lastSegment.forest);
		int trackSegment = Mathf.FloorToInt(Random.Range(0f, trackTypes.Count - 0.0001f));
		GameObject newObject = trackTypes[trackSegment];
		TrackSegment pooledTrackSegment = newObject.GetComponent<TrackSegment>();
		newObject.transform.position = spawnPos;
		newObject.transform.rotation = lastSegment.transform.rotation;
		trackTypes[trackSegment].SetActive(true);
		if (a_lastSegment == null) {
			existingTrackSegments.Add(pooledTrackSegment);
		}
		trackTypes.RemoveAt(trackSegment);
		return pooledTrackSegment;
	}

	/// <summary>
	/// Returns null for a width outside the three cases.
	/// </summary>
	List<GameObject> GetTrackList(TrackSegment.WidthType a_width, bool a_forest) {
		switch (a_width) {
			case TrackSegment.WidthType.NORMAL:
				if (a_forest) {
					return forestTrackSegments;
				} else {
					return normalTrackSegments;
				}
			case TrackSegment.WidthType.THIN:
				if (a_forest) {
					return forestThinTrackSegments;
				} else {
					return thinTrackSegments;
				}
			case TrackSegment.WidthType.EXTRA_THIN:
				if (a_forest) {
					return forestExtraThinTrackSegments;
				} else {
					return extraThinTrackSegments;
				}
		}
		return null;
	}
	void RemoveOldTrackSegment() {
		// After the game ends, the road is no longer trimmed.
		if (gameFinished) {
			return;
		}
		if (removedFirstSegment) {
			// Passing the bridge end destroys it and starts clearing the non-forest pools.
			if (bridgeSpawnFinished && existingTrackSegments[0] == spawnedBridgeEndSegment) {
				Destroy(spawnedBridgeEndSegment.gameObject);
				existingTrackSegments.RemoveAt(0);
				StartCoroutine(DestroyNonForestTrackSegments());
			} else if (existingTrackSegments[0] is ShootModeTrackSegment) {
				Destroy(existingTrackSegments[0].gameObject);
				existingTrackSegments.RemoveAt(0);
			} else {
				GetTrackList(existingTrackSegments[0].width, existingTrackSegments[0].forest).Add(existingTrackSegments[0].gameObject);
				existingTrackSegments[0].gameObject.SetActive(false);
				existingTrackSegments.RemoveAt(0);
			}
		} else {
			removedFirstSegment = true;
			existingTrackSegments[0].gameObject.SetActive(false);
			existingTrackSegments.RemoveAt(0);
		}
	} 

	/// <summary>
	/// Destroys one pooled object per frame to spread the cost. Segments on the road are not in the
	/// pools and are unaffected.
	/// </summary>
	IEnumerator DestroyNonForestTrackSegments() {
		for (int i = 0; i < normalTrackSegments.Count; i++) {
			Destroy(normalTrackSegments[i]);
			yield return null;
		}
		normalTrackSegments.Clear();

		for (int i = 0; i < thinTrackSegments.Count; i++) {
			Destroy(thinTrackSegments[i]);
			yield return null;
		}
		thinTrackSegments.Clear();

		for (int i = 0; i < extraThinTrackSegments.Count; i++) {
			Destroy(extraThinTrackSegments[i]);
			yield return null;
		}
		extraThinTrackSegments.Clear();
	}

    /// <summary>
    /// Returns the segment right after a_segment if it is a shoot-mode segment. Otherwise, or if
    /// a_segment is last or absent, it returns null.
    /// </summary>
    public ShootModeTrackSegment GetTrackAfterTrackSegment(ShootModeTrackSegment a_segment) {
        for (int i = 0; i < existingTrackSegments.Count; i++) {
            if (existingTrackSegments[i] == a_segment) {
                if (i < existingTrackSegments.Count - 1 && existingTrackSegments[i + 1] is ShootModeTrackSegment) {
                    return (ShootModeTrackSegment) existingTrackSegments[i + 1];
                }
                break;
            }
        }
        return null;
    }

	/// <summary>
	/// Returns the first forward-facing segment whose BackZ..FrontZ range, inclusive, holds a_zPos,
	/// or null.
	/// </summary>
	public TrackSegment GetCurrentTrackSegment(float a_zPos) {
		for (int i = 0; i < existingTrackSegments.Count; i++) {
			if (Mathf.Abs(existingTrackSegments[i].transform.rotation.eulerAngles.y) > 3f && existingTrackSegments[i].transform.rotation.eulerAngles.y < 357f) {
				continue;
			}
			if (a_zPos < existingTrackSegments[i].BackZ || a_zPos > existingTrackSegments[i].FrontZ) {
				continue;
			}
			return existingTrackSegments[i];
		}
		return null;
	}

    /// <summary>
    /// a_useSpline is false when no forward-facing segment covers a_zPos or it has no obstacle
    /// spline; then 0 is returned.
    /// </summary>
    public float GetObstacleCarDesiredX(float a_zPos, out bool a_useSpline) {
        for (int i = 0; i < existingTrackSegments.Count; i++) {
            if (Mathf.Abs(existingTrackSegments[i].transform.rotation.eulerAngles.y) > 3f && existingTrackSegments[i].transform.rotation.eulerAngles.y < 357f) {
                continue;
            }
            if (a_zPos < existingTrackSegments[i].BackZ || a_zPos > existingTrackSegments[i].FrontZ) {
                continue;
            }
            if (existingTrackSegments[i].obstacleCarSpline == null) {
                a_useSpline = false;
                return 0f;
            }
            a_useSpline = true;
            // Plane(Vector3.back, z) is the plane of constant z, so this gives the spline's x
            // where it crosses a_zPos.
            return existingTrackSegments[i].obstacleCarSpline.GetPositionOnSpline(existingTrackSegments[i].obstacleCarSpline.GetClosestPointParamToPlane(new Plane(Vector3.back, a_zPos), 2, 0f, 1f, 0.01f)).x;
        }
        a_useSpline = false;
        return 0f;
    }

	/// <summary>
	/// Uses the first forward-facing segment whose front lies beyond a_zPos. Returns radians, or 0
	/// when none matches.
	/// </summary>
	public float GetTrackAngle(float a_zPos, float a_xPos) {
		for (int i = 0; i < existingTrackSegments.Count; i++) {
			if (Mathf.Abs(existingTrackSegments[i].transform.rotation.eulerAngles.y) > 3f && existingTrackSegments[i].transform.rotation.eulerAngles.y < 357f) {
				continue;
			}
			if (a_zPos < existingTrackSegments[i].FrontZ) {
				float leftParam = existingTrackSegments[i].leftSpline.GetClosestPointParamToPlane(new Plane(Vector3.back, a_zPos), 2, 0f, 1f, 0.01f);
				float rightParam = existingTrackSegments[i].rightSpline.GetClosestPointParamToPlane(new Plane(Vector3.back, a_zPos), 2, 0f, 1f, 0.01f);
				float leftBorder = existingTrackSegments[i].leftSpline.GetPositionOnSpline(leftParam).x;
				float rightBorder = existingTrackSegments[i].rightSpline.GetPositionOnSpline(rightParam).x;
				// Gives 1 at the left border and 0 at the right. For example, borders -5 and 5
				// with x 0 give 0.5.
				float relativeValue = 1f - ((a_xPos - leftBorder) / (rightBorder - leftBorder));
				Vector3 leftDir = existingTrackSegments[i].leftSpline.GetTangentToSpline(leftParam);
				Vector3 rightDir = existingTrackSegments[i].rightSpline.GetTangentToSpline(rightParam);
				Vector3 direction = leftDir*relativeValue + rightDir*(1f-relativeValue);
				// A tangent straight along +z gives 0. A tangent (1, 0, 1) gives -(π/4 - π/2) =
				// π/4.
				return -(Mathf.Atan2(direction.z, direction.x) - (Mathf.PI / 2));
			}
		}
		return 0f;
	}

	/// <summary>
	/// The x of the left border at a_zPos on the first forward-facing segment whose front lies
	/// beyond it, or 0.
	/// </summary>
	public float GetLeftTrackPoint(float a_zPos) {
		for (int i = 0; i < existingTrackSegments.Count; i++) {
			if (Mathf.Abs(existingTrackSegments[i].transform.rotation.eulerAngles.y) > 3f && existingTrackSegments[i].transform.rotation.eulerAngles.y < 357f) {
				continue;
			}
			if (a_zPos < existingTrackSegments[i].FrontZ) {
				return existingTrackSegments[i].leftSpline.GetPositionOnSpline(existingTrackSegments[i].leftSpline.GetClosestPointParamToPlane(new Plane(Vector3.back, a_zPos), 2, 0f, 1f, 0.01f)).x;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Same as the overload above, also reporting the segment used, or null together with 0.
	/// </summary>
	public float GetLeftTrackPoint(float a_zPos, out TrackSegment a_objectTrackSegment) {
		for (int i = 0; i < existingTrackSegments.Count; i++) {
			if (Mathf.Abs(existingTrackSegments[i].transform.rotation.eulerAngles.y) > 3f && existingTrackSegments[i].transform.rotation.eulerAngles.y < 357f) {
				continue;
			}
			if (a_zPos < existingTrackSegments[i].FrontZ) {
				a_objectTrackSegment = existingTrackSegments[i];
				return existingTrackSegments[i].leftSpline.GetPositionOnSpline(existingTrackSegments[i].leftSpline.GetClosestPointParamToPlane(new Plane(Vector3.back, a_zPos), 2, 0f, 1f, 0.01f)).x;
			}
		}
		a_objectTrackSegment = null;
		return 0f;
	}

	/// <summary>
	/// The x of the right border at a_zPos on the first forward-facing segment whose front lies
	/// beyond it, or 0.
	/// </summary>
	public float GetRightTrackPoint(float a_zPos) {
		for (int i = 0; i < existingTrackSegments.Count; i++) {
			if (Mathf.Abs(existingTrackSegments[i].transform.rotation.eulerAngles.y) > 3f && existingTrackSegments[i].transform.rotation.eulerAngles.y < 357f) {
				continue;
			}
			if (a_zPos < existingTrackSegments[i].FrontZ) {
				return existingTrackSegments[i].rightSpline.GetPositionOnSpline(existingTrackSegments[i].rightSpline.GetClosestPointParamToPlane(new Plane(Vector3.back, a_zPos), 2, 0f, 1f, 0.01f)).x;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Same as the overload above, also reporting the segment used, or null together with 0.
	/// </summary>
	public float GetRightTrackPoint(float a_zPos, out TrackSegment a_objectTrackSegment) {
		for (int i = 0; i < existingTrackSegments.Count; i++) {
			if (Mathf.Abs(existingTrackSegments[i].transform.rotation.eulerAngles.y) > 3f && existingTrackSegments[i].transform.rotation.eulerAngles.y < 357f) {
				continue;
			}
			if (a_zPos < existingTrackSegments[i].FrontZ) {
				a_objectTrackSegment = existingTrackSegments[i];
				return existingTrackSegments[i].rightSpline.GetPositionOnSpline(existingTrackSegments[i].rightSpline.GetClosestPointParamToPlane(new Plane(Vector3.back, a_zPos), 2, 0f, 1f, 0.01f)).x;
			}
		}
		a_objectTrackSegment = null;
		return 0f;
	}

	/// <summary>
	/// Moves outward from the right border. For example, border 4 with collisionDistance 1 gives 5.
	/// </summary>
	public float GetRightCollisionPoint(float a_zPos) {
		return GetRightTrackPoint(a_zPos) + collisionDistance;
	}

	public float GetLeftCollisionPoint(float a_zPos) {
		return GetLeftTrackPoint(a_zPos) - collisionDistance;
	}

	public float GetRightStopTurningPoint(float a_zPos) {
		return GetRightTrackPoint(a_zPos) + stopTurningWidth;
	}

	/// <summary>
	/// Subtracting moves outward from the left border, mirroring the right-hand version.
	/// </summary>
	public float GetLeftStopTurningPoint(float a_zPos) {
		return GetLeftTrackPoint(a_zPos) - stopTurningWidth;
	}

	/// <summary>
	/// Only the newest segment is checked. The result is true only when it is a dead end and a_zPos
	/// lies beyond its front.
	/// </summary>
	public bool GetPointPastDeadEnd(float a_zPos) {
		TrackSegment lastTrack = existingTrackSegments[existingTrackSegments.Count - 1];
		if (lastTrack.killAtEnd && lastTrack.FrontZ < a_zPos) {
			return true;
		}
		return false;
	}
}
