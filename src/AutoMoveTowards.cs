/*
 * Plans a walk across a grid of ground tiles one step per call and tracks its progress through
 * callbacks. CalculateMovementEvent scores the neighbouring tiles and returns the lowest-scoring
 * direction not yet tried from the current square, or a none movement on arrival, on running out
 * of moves, or when nothing is viable. The caller then reports the step through DoMovementStart
 * and the DoLastMovement methods, which update lastMovement, movementsMap and movementsMade. Those
 * records feed back into the next calculation to skip repeats and demote recently left squares.
 * DoSet is expected before calculating, and the completed flag lets DoComplete or DoAbort finish
 * the walk just once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AutoMoveTowards {

	public bool debug;

	public Vector3 origin;
	public Vector3 destination;
	public int usedMovements = 0;

	public bool completed = false;
	public bool aborted = false;

	public bool unreachable = false;

	/// <summary>
	/// Captured once, when the object is constructed.
	/// </summary>
	public float time = Time.time;

	/// <summary>
	/// Every value of the enum, none included, visited in enum order by CalculateMovementEvent.
	/// </summary>
	public Array movementTypes = Enum.GetValues(typeof(MovementHandler.Movement));
	public List<Vector3> referencePositions = new List<Vector3>();

	/// <summary>
	/// Cap on movements started; CanMove compares it with usedMovements.
	/// </summary>
	public int maxMovements = 99999999;

	public Action<AutoMoveTowards> OnSet;
	public Action<AutoMoveTowards> OnUnset;

	public Action<AutoMoveTowards> OnComplete;
	public Action<AutoMoveTowards> OnAbort;

	public Action<AutoMoveTowards, MovementEvent> OnUnreachable;

	public Action<AutoMoveTowards, MovementEvent> OnMovementStart;
	public Action<AutoMoveTowards, MovementEvent> OnMovementComplete;
	public Action<AutoMoveTowards, MovementEvent, Collision, GameObject> OnLastMovementCollision;
	public Action<AutoMoveTowards, MovementEvent>  OnMovementAbort;

	/// <summary>
	/// Applied to destination and reference positions in DoSet, and to the current and winning
	/// positions in CalculateMovementEvent, before the exact x/z comparisons and movementsMap
	/// lookups.
	/// </summary>
	public Func<Vector3, Vector3> normalizationMethod;

	public MovementEvent lastMovement;

	/// <summary>
	/// Keyed by the exact origin vector; lists the directions already started from that square so
	/// they are skipped there later.
	/// </summary>
	public Dictionary<Vector3, List<MovementHandler.Movement>> movementsMap = new Dictionary<Vector3, List<MovementHandler.Movement>>();
	/// <summary>
	/// Chronological history; only the newest eight entries are scanned for the revisit penalty.
	/// </summary>
	public List<MovementEvent> movementsMade = new List<MovementEvent>();

	/// <summary>
	/// Result of the last calculation that got past the arrival and move-limit checks.
	/// </summary>
	[HideInInspector]
	public MovementEvent lastWinnerMovement;
	/// <summary>
	/// Scores from the last calculation, left at -1 for any direction that was not scored.
	/// </summary>
	[HideInInspector]
	public float lastMovementScoreFront = -1;
	[HideInInspector]
	public float lastMovementScoreBack = -1;
	[HideInInspector]
	public float lastMovementScoreRight = -1;
	[HideInInspector]
	public float lastMovementScoreLeft = -1;

	/// <summary>
	/// The list is kept by reference, so DoSet rewrites the caller's elements in place.
	/// </summary>
	public AutoMoveTowards(Vector3 destination, List<Vector3> referencePositions){
		this.destination = destination;
		this.referencePositions = referencePositions;
	}

	public AutoMoveTowards(Vector3 destination) : this(destination, new List<Vector3>()){
	}

	/// <summary>
	/// Counts the move, appends it to the history and files its direction under its origin square.
	/// </summary>
	public void AddMovement(MovementEvent movementMade)
	{
		usedMovements++;

		movementsMade.Add(movementMade);

		// Creates the list on the first move from an origin so the lookup below always finds one.
		if (!movementsMap.ContainsKey (movementMade.origin))
		{
			movementsMap.Add (movementMade.origin, new List<MovementHandler.Movement>());
		}

		List<MovementHandler.Movement> movements;
		movementsMap.TryGetValue (movementMade.origin, out movements);
		movements.Add(movementMade.movement);
	}

	public bool CanMove()
	{
		// Example: maxMovements 3 and usedMovements 3 gives 0, so no further moves.
		return (maxMovements - usedMovements > 0);
	}

	/// <summary>
	/// Ends the walk as failed: closes an unfinished last movement as aborted, then fires OnAbort.
	/// Does nothing if the walk already completed or aborted.
	/// </summary>
	public void DoAbort()
	{
		if(!completed)
		{
			// Set before anything else so nested calls to DoComplete or DoAbort return at once.
			completed = true;

			if (lastMovement != null && !lastMovement.completed) {
				DoLastMovementAbort ();
			}

			aborted = true;

			if(debug)
				Debug.Log("AutoMoveTowards "+destination+" EVENT: DoAbort()");

			if(OnAbort != null)
				OnAbort(this);
		}
	}
	/// <summary>
	/// Ends the walk as succeeded, closing an unfinished last movement first.
	/// </summary>
	public void DoComplete()
	{
		if(!completed)
		{
			// Set before DoLastMovementComplete, which calls DoComplete again when the movement
			// reached the destination; the flag turns that nested call into a no-op.
			completed = true;

			if(debug)
				Debug.Log("AutoMoveTowards "+destination+" EVENT: DoComplete()");
			
			if(lastMovement != null && !lastMovement.completed)
			{
				DoLastMovementComplete ();
			}

			if(OnComplete != null)
				OnComplete(this);
		}
	}
	/// <summary>
	/// Aborts the walk if it is not finished yet, then always fires OnUnset.
	/// </summary>
	public void DoUnset()
	{
		if (!completed)
		{
			DoAbort ();
		}

		if(debug)
			Debug.Log("AutoMoveTowards "+destination+" EVENT: DoUnset()");

		if(OnUnset != null)
			OnUnset(this);

	}
	/// <summary>
	/// CalculateMovementEvent normalizes the current position but compares it with destination as
	/// stored, so destination is expected to be normalized here first.
	/// </summary>
	public void DoSet()
	{
		if(debug)
			Debug.Log("AutoMoveTowards "+destination+" EVENT: DoSet()");

		if(normalizationMethod != null)
		{
			destination = normalizationMethod(destination);

			// Normalize reference positions
			for(int i = 0; i < referencePositions.Count; i++)
			{
				referencePositions[i] = normalizationMethod(referencePositions[i]);
			}
		}

		if(OnSet != null)
			OnSet(this);

	}

	/// <summary>
	/// The executed flag makes this run once per event; the event becomes lastMovement and is
	/// recorded in the history and map.
	/// </summary>
	public void DoMovementStart(MovementEvent movementEvent)
	{
		if(!movementEvent.executed)
		{
			if(debug)
				Debug.Log("AutoMoveTowards "+destination+" EVENT: DoMovementStart()");

			movementEvent.executed = true;

			lastMovement = movementEvent;
			AddMovement (movementEvent);

			if(OnMovementStart != null)
				OnMovementStart(this, movementEvent);

		}
	}
	/// <summary>
	/// Closes the current movement; when it ended on the destination's x and z (y ignored), the
	/// whole walk completes too.
	/// </summary>
	public void DoLastMovementComplete()
	{
		if (lastMovement != null && !lastMovement.completed)
		{
			if(debug)
				Debug.Log("AutoMoveTowards "+destination+" EVENT: DoLastMovementComplete()");

			lastMovement.completed = true;

			if(OnMovementComplete != null)
				OnMovementComplete(this, lastMovement);

			if (lastMovement.position.x == destination.x && lastMovement.position.z == destination.z)
			{
				DoComplete ();
			}
		}
	}
	/// <summary>
	/// Forwards a collision of the current movement, but only once a movement has been started.
	/// </summary>
	public void DoLastMovementCollision(Collision other, GameObject gameObject)
	{
		if(debug)
			Debug.Log("AutoMoveTowards "+destination+" EVENT: DoLastMovementCollision( "+other.gameObject.name+" )");


		if(OnLastMovementCollision != null && lastMovement != null)
			OnLastMovementCollision(this, lastMovement, other, gameObject);
	}
	/// <summary>
	/// Marks the current movement as both completed and aborted; does nothing if it is already
	/// closed.
	/// </summary>
	public void DoLastMovementAbort()
	{
		if (lastMovement != null && !lastMovement.completed)
		{
			if(debug)
				Debug.Log("AutoMoveTowards EVENT: DoLastMovementAbort()");

			lastMovement.completed = true;
			lastMovement.aborted = true;

			if(OnMovementAbort != null)
				OnMovementAbort(this, lastMovement);

		}
	}

	/// <summary>
	/// Returns the chosen step as a MovementEvent whose movement is none when no step is chosen;
	/// only after arrival or exhausted moves does it also fire DoComplete or DoAbort. currentTile's
	/// neighbours are read for each direction value in the enum.
	/// </summary>
	public MovementEvent CalculateMovementEvent(
		Vector3 currentPosition,
		GroundTile currentTile,
		int boxSize,
		float maxStepHeight,
		float maxDropHeight,
		bool canGoFront,
		bool canGoBack,
		bool canGoLeft,
		bool canGoRight,

		bool isInvulnerable
	)
	{

		if(debug)
			Debug.Log("CalculateMovement to "+destination+": Current position "+currentPosition+" ---");

		// Recorded from the raw position, before normalization, on every call made while no
		// movement has started.
		if (usedMovements == 0) {
			origin = currentPosition;
		}

		if(normalizationMethod != null)
			currentPosition = normalizationMethod(currentPosition);
		
		MovementEvent movementEvent = new MovementEvent ();
		movementEvent.movement = MovementHandler.Movement.none;
		// The normalized position is the key used for movementsMap lookups and history
		// comparisons.
		movementEvent.origin = currentPosition;

		// Reset so that directions not scored this round read -1.
		lastMovementScoreFront = -1;
		lastMovementScoreBack = -1;
		lastMovementScoreRight = -1;
		lastMovementScoreLeft = -1;

		// Arrival is checked on x and z only; a square above or below the destination also counts.
		if(currentPosition.x == destination.x && currentPosition.z == destination.z)
		{
			if(debug)
				Debug.Log("CalculateMovement: Destination reached. Trigger complete...");

			DoComplete();
			return movementEvent;
		}

		// This early return, like the one above, leaves lastWinnerMovement unchanged.
		if(!CanMove())
		{
			if(debug)
				Debug.Log("CalculateMovement: No movements remaining. Trigger abort...");

			DoAbort();
			return movementEvent;
		}

		if(debug)
			Debug.Log("CalculateMovement: calculating possible movements...");

		List<MovementHandler.Movement> madeMovements;
		// madeMovements stays null when no movement has started from this square.
		movementsMap.TryGetValue (movementEvent.origin, out madeMovements);

		
		int ignoredMovements = 0;

		int possibleMovements = 0;

		// Sorted ascending, so the first entry has the lowest, best score; keys must be unique,
		// which the nudge loop below ensures.
		SortedList<float,MovementHandler.Movement> possibleMovementsSorted = new SortedList<float, MovementHandler.Movement>();

		// The enum includes none, which never sets nextPosition, so it is dropped by the position
		// check below.
		foreach(MovementHandler.Movement movement in movementTypes){

			float movementScore = 0;

			// Stays equal to currentPosition when the direction is blocked; the x/z check further
			// down relies on that to drop it.
			Vector3 nextPosition = currentPosition;
			GroundTile nextTile = null;
			bool recentlyVisiteDTile = false;
			float heightDiff = 0;

			#region Check tile availability

			// A direction is possible only if allowed, present and unlocked, and either undamaged
			// or the character is invulnerable. Otherwise nextPosition stays at currentPosition.
			if(movement == MovementHandler.Movement.right){
				if(canGoRight && currentTile.surroundingTiles.right != null && !currentTile.surroundingTiles.right.isLocked()) {

					if (!currentTile.surroundingTiles.right.hasActiveDamage () || isInvulnerable)
					{
						nextPosition.x += boxSize;
						nextTile = currentTile.surroundingTiles.right;
						possibleMovements++;
					}
					else
						if (debug) 
							Debug.Log ("movement " + movement + " not available: " + canGoRight + " / surrounding tile " + ((currentTile.surroundingTiles.right != null) ? 1 : 0) + " has active damage");
				}
				else
					if (debug) 
						Debug.Log ("movement " + movement + " not available: " + canGoRight + " / surrounding tile " + ((currentTile.surroundingTiles.right != null) ? 1 : 0));
			}
			if(movement == MovementHandler.Movement.left) {
				if(canGoLeft && currentTile.surroundingTiles.left != null && !currentTile.surroundingTiles.left.isLocked()) {

					if (!currentTile.surroundingTiles.left.hasActiveDamage () || isInvulnerable)
					{
						nextPosition.x -= boxSize;
						nextTile = currentTile.surroundingTiles.left;
						possibleMovements++;
					}
					else
						if (debug) 
							Debug.Log ("movement " + movement + " not available: " + canGoLeft + " / surrounding tile " + ((currentTile.surroundingTiles.left != null) ? 1 : 0) + " has active damage");
				}
				else
					if (debug) 
						Debug.Log ("movement " + movement + " not available: " + canGoLeft + " / surrounding tile " + ((currentTile.surroundingTiles.left != null) ? 1 : 0));
			}
			if(movement == MovementHandler.Movement.front) {
				if(canGoFront && currentTile.surroundingTiles.front != null && !currentTile.surroundingTiles.front.isLocked()) {

					if (!currentTile.surroundingTiles.front.hasActiveDamage () || isInvulnerable)
					{
						nextPosition.z += boxSize;
						nextTile = currentTile.surroundingTiles.front;
						possibleMovements++;
					}
					else
						if (debug) 
							Debug.Log ("movement " + movement + " not available: " + canGoFront + " / surrounding tile " + ((currentTile.surroundingTiles.front != null) ? 1 : 0) + " has active damage");
				}
				else
					if (debug) 
						Debug.Log ("movement " + movement + " not available: " + canGoFront + " / surrounding tile " + ((currentTile.surroundingTiles.front != null) ? 1 : 0));
			}
			if(movement == MovementHandler.Movement.back) {
				if(canGoBack && currentTile.surroundingTiles.back != null && !currentTile.surroundingTiles.back.isLocked()) {

					if (!currentTile.surroundingTiles.back.hasActiveDamage () || isInvulnerable)
					{
						nextPosition.z -= boxSize;
						nextTile = currentTile.surroundingTiles.back;
						possibleMovements++;
					}
					else
						if (debug) 
							Debug.Log ("movement " + movement + " not available: " + canGoBack + " / surrounding tile " + ((currentTile.surroundingTiles.back != null) ? 1 : 0) + " has active damage");

				}
				else
					if (debug) 
						Debug.Log ("movement " + movement + " not available: " + canGoBack + " / surrounding tile " + ((currentTile.surroundingTiles.back != null) ? 1 : 0));
			}

			#endregion


			#region Check made movements
			// Runs whether or not the direction was available, so ignoredMovements can also count
			// directions that are blocked now.
			if (madeMovements != null && madeMovements.Contains (movement))
			{
				if(debug)
					Debug.Log("movement "+movement+" already made at: "+movementEvent.origin+" ignoring...");

				ignoredMovements++;
				continue;
			}
			#endregion

			#region Evaluate score and available

			// Drops blocked directions and none, whose position never changed.
			if (currentPosition.x != nextPosition.x || currentPosition.z != nextPosition.z)
			{

				// Higher score is worse, lower is better

				float distanceToDestination = Vector3.Distance (nextPosition, destination) + UnityEngine.Random.Range (0f, 0.0004f);
				movementScore = distanceToDestination;

				#region Nexttile to positon offset

				if (nextTile != null) {
					// Example: current y 2 and tile y 0 gives -2, a drop of 2.
					heightDiff = nextTile.groundPosition.position.y - currentPosition.y; // Negative: down - Positive: up

					float differenceAbs = Mathf.Abs(heightDiff);

					// Example with maxStepHeight 1 and maxDropHeight 3: a drop of 4 is skipped, a
					// drop of 2 adds 4, a drop of 0.75 adds 0.75, a climb of 0.75 adds 0.375, and
					// a climb of 2 also lands in the climb branch and adds 1. A skipped drop was
					// already counted as possible but not as ignored.
					if (-heightDiff > maxDropHeight)
					{

						if(debug)
							Debug.Log("movement " + movement + " cannot be made at: " + movementEvent.origin + " Drop is too high (" + differenceAbs + "). Ignoring...");

						// Drop too high: Ignore movement ready to fall
						continue;
					}
					else if (-heightDiff > maxStepHeight)
					{

						// Going down too much: Demote
						movementScore += differenceAbs*2;

					}else if (-heightDiff > maxStepHeight/2)
					{

						// Going down slightly: Demote 
						movementScore += differenceAbs;

					}
					else if (heightDiff > maxStepHeight/2)
					{
						// Going up slightly: Demote 
						movementScore += differenceAbs/2;
					}
					else
					{
						// Same height tile: Ignore for promoting/demoting
					}

				}

				#endregion

				#region Avoid already visited places demote

				// i is 1 for the newest history entry; the loop covers at most the eight newest.
				int i = 0;
				for(int id = movementsMade.Count-1; id >= 0; id--)
				{
					i++;

					const int maxStepsBack = 8;

					if(id < movementsMade.Count-maxStepsBack)
					{
						break;
					}

					MovementEvent madeMovement = movementsMade[id];
					// Compares formatted strings, so positions that print the same match even when
					// they differ below the printed precision.
					if (madeMovement.origin.ToString() == nextPosition.ToString())
					{
						recentlyVisiteDTile = true;

						if(debug)
							Debug.Log("Demote already visited place ("+id+" movements ago) "+movementEvent.origin);

						// Already visited tile: Demote 
						movementScore += 50/i;

						break;
					}
				}
				#endregion

				#region Avoid all already visited places demote

				// Reference positions: avoid closer positions changing the weight slightly
				if (referencePositions.Count > 0) {
					// Each reference's distance is divided by its index plus one, so earlier
					// references weigh more.
					float referenceDifficulty = 0;

					for (int i2 = 0; i2 < referencePositions.Count; i2++) {
						float distanceToPosition = (Vector3.Distance (nextPosition, referencePositions [i2]) + UnityEngine.Random.Range (0f, 0.0004f)) / (i2 + 1);
						referenceDifficulty += distanceToPosition;

						// Try keeping in the same height too
						referenceDifficulty += Math.Abs (nextPosition.y - referencePositions [i2].y) / 2;
					}

					// Example: a single reference 4 away with a height gap of 2 adds (4 + 1) / 1 /
					// 2 = 2.5.
					movementScore += (referenceDifficulty / referencePositions.Count) / 2;

				}
				#endregion

				if(debug)
					Debug.Log("movement "+movement+" / Distance to destPosition "+distanceToDestination+" / "+((recentlyVisiteDTile) ? "recently visited":"not recently visited")+" / Height difference to tile "+heightDiff+" / SCORE: "+movementScore);

				// Same-score directions are pushed 0.0001 apart; the nudged score is what is
				// stored and reported.
				while (possibleMovementsSorted.ContainsKey(movementScore))
				{
					movementScore += 0.0001f;
				}

				possibleMovementsSorted.Add(movementScore, movement);


				// Last score debug
				if(movement == MovementHandler.Movement.right)
				{
					lastMovementScoreRight = movementScore;
				}
				if(movement == MovementHandler.Movement.left)
				{
					lastMovementScoreLeft = movementScore;
				}
				if(movement == MovementHandler.Movement.front)
				{
					lastMovementScoreFront = movementScore;
				}
				if(movement == MovementHandler.Movement.back)
				{
					lastMovementScoreBack = movementScore;
				}
			}

			#endregion
			
		}

		// Only the direction is stored, so its position is rebuilt. Every stored entry moved, so
		// the first, lowest-scoring entry wins.
		foreach(KeyValuePair<float,MovementHandler.Movement> possibleMovementSorted in possibleMovementsSorted)
		{
			MovementHandler.Movement movement = possibleMovementSorted.Value;

			Vector3 nextPosition = currentPosition;

			if(movement == MovementHandler.Movement.right)
				nextPosition.x += boxSize;
			if(movement == MovementHandler.Movement.left)
				nextPosition.x -= boxSize;
			if(movement == MovementHandler.Movement.front)
				nextPosition.z += boxSize;
			if(movement == MovementHandler.Movement.back)
				nextPosition.z -= boxSize;

			if (currentPosition.x != nextPosition.x || currentPosition.z != nextPosition.z)
			{

				// nextGroundTile below comes from the same neighbour that was checked for
				// availability.
				movementEvent.position = (normalizationMethod != null) ? normalizationMethod(nextPosition) : nextPosition;
				movementEvent.movement = movement;

				if (currentTile != null)
				{
					if (movement == MovementHandler.Movement.right)
					{
						movementEvent.nextGroundTile = currentTile.surroundingTiles.right;
					}
					if (movement == MovementHandler.Movement.left)
					{
						movementEvent.nextGroundTile = currentTile.surroundingTiles.left;
					}
					if (movement == MovementHandler.Movement.front)
					{
						movementEvent.nextGroundTile = currentTile.surroundingTiles.front;
					}
					if (movement == MovementHandler.Movement.back)
					{
						movementEvent.nextGroundTile = currentTile.surroundingTiles.back;
					}
				}

				if(debug)
					Debug.Log("winner movement: "+movement);

				break;
			}

		}
			

		if (movementEvent.movement == MovementHandler.Movement.none)
		{
			if(debug)
				Debug.Log("No movements available");

			// No more options left
			if (ignoredMovements == possibleMovements)
			{

				if(debug)
					Debug.Log("All possible movements have been made. Destination unreachable.");

				unreachable = true;

				if(OnUnreachable != null)
					OnUnreachable(this, movementEvent);
				
			}
		}

		// Kept for inspection together with the per-direction scores.
		lastWinnerMovement = movementEvent;

		return movementEvent;
		
	}



	/// <summary>
	/// One step: executed is set by DoMovementStart, and completed and aborted by the
	/// DoLastMovement methods; time is taken at creation.
	/// </summary>
	public class MovementEvent {

		public Vector3 origin;
		public Vector3 position;
		public MovementHandler.Movement movement;
		public bool executed;
		public bool completed;
		public bool aborted;

		public float time = Time.time;

		public GroundTile nextGroundTile;

	}


}
