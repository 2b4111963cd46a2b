using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Describes a character entering or leaving a tile, filled in from the components found on both
/// objects.
/// </summary>
public class TileEvent {

	/* Tile events are triggered by external factors and sent to the GroundTile.cs file to decide how to handle it. */
	
	public enum Type {
		any = 0,
		enter = 1,
		exit = 2
	};

	public Type type;
	public GameObject tileGameObject;
	public GameObject targetGameObject;

	/* General purpose */
	public Character character;
	
	/* Player specific data */
	public Player player;
	public List<Player> playersQueue;

	/* Enemy specific data */
	public Enemy enemy;

	/* Track data the tile object */
	public GroundTile groundTile;
	public ZoneTile zoneTile;
	
	/* Used for debugging */
	public string uid;
	/// <summary>
	/// Set when the event is built, using the game time of that frame.
	/// </summary>
	public float time = Time.time;

	public TileEvent(string uid, Type type, GameObject tileGameObject, GameObject targetGameObject) {

		this.uid = uid;
		this.type = type;
		this.tileGameObject = tileGameObject;
		this.targetGameObject = targetGameObject;

		/* Add extra data if the target gameobject inherits from a Character */

		if(targetGameObject!=null && targetGameObject.GetComponent<Character>()!=null) {

			this.character = targetGameObject.GetComponent<Character>();

			/* Player */
			if(targetGameObject.GetComponent<Player>()!=null) {
				this.player = targetGameObject.GetComponent<Player>();
				this.playersQueue = this.player.GetPlayersQueue();
			}
			
			/* Enemy */
			if(targetGameObject.GetComponent<Enemy>()!=null) {
				this.enemy = targetGameObject.GetComponent<Enemy>();
			}

		}
		
		/* Add extra data if the tile gameobject inherits from a Tile */

		if(tileGameObject!=null) {
			
			if(tileGameObject.GetComponent<GroundTile>()!=null) {
				this.groundTile = tileGameObject.GetComponent<GroundTile>();
			}

			if(tileGameObject.GetComponent<ZoneTile>()!=null) {
				this.zoneTile = tileGameObject.GetComponent<ZoneTile>();
			}

		}

	}

	public static TileEvent NewEnterEvent(string uid, GameObject tileGameObject, GameObject targetGameObject) {
		return new TileEvent(uid, Type.enter, tileGameObject, targetGameObject);
	}

	public static TileEvent NewExitEvent(string uid, GameObject tileGameObject, GameObject targetGameObject) {
		return new TileEvent(uid, Type.exit, tileGameObject, targetGameObject);
	}

}
