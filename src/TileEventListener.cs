/*
 * Receives tile events and decides, through filters, which code reacts to them. A GroundTile sends
 * each event to registered listeners together with that registration's filter, and a matching
 * event is broadcast with SendMessage to the components on this GameObject. The tile's own
 * listener also runs AutoTriggerTileEvent, which tests each entry of autoTriggers against its own
 * filter and invokes that entry's UnityEvent. Both paths rely on the static CheckFilters, which
 * applies filter groups covering uid and event type, tile objects, character, enemy, player and
 * player queue.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class TileEventListener : MonoBehaviour {

	/// <summary>
	/// Each non-null field narrows the match; a null field is not checked.
	/// </summary>
	[System.Serializable]
	public class TileEventFilterTileGroup {
		public GameObject tileGameObject;
		public GameObject targetGameObject;
		public GroundTile groundTile;
		public ZoneTile zoneTile;
	}

	/// <summary>
	/// mustBeCharacter set to any disables the whole group; the object and uid checks apply only
	/// when it is yes.
	/// </summary>
	[System.Serializable]
	public class TileEventFilterCharacterGroup {
		public BoolFilter mustBeCharacter;
		[Space(10)]
		public Character characterObject;
		public string uid;
		public StringCondition uidCondition;
	}

	/// <summary>
	/// Unlike the other groups, the uid here is always compared for equality and has no condition
	/// setting.
	/// </summary>
	[System.Serializable]
	public class TileEventFilterEnemyGroup {
		public BoolFilter mustBeEnemy;
		[Space(10)]
		public Character enemyOject;
		public string uid;
	}


	/// <summary>
	/// status none, and any for the two BoolFilters, leave those checks off.
	/// </summary>
	[System.Serializable]
	public class TileEventFilterPlayerGroup {
		public BoolFilter mustBePlayer;
		[Space(4)]
		public Player playerObject;
		public string uid;
		public StringCondition uidCondition;
		public Player.Status status;
		public BoolFilter isFirstLeader;
		public BoolFilter isLastFollower;
	}
		
	/// <summary>
	/// A size of zero or less turns that bound off; containsUid is matched against the uid of each
	/// queued player's character.
	/// </summary>
	[System.Serializable]
	public class TileEventFilterPlayerQueueGroup {
		public BoolFilter mustBeQueue;
		[Space(4)]
		public int minQueueSize;
		public int maxQueueSize;
		public string containsUid;
		public StringCondition uidCondition;
	}

	/// <summary>
	/// An empty tileUid skips the uid test, and eventType any accepts both enter and exit.
	/// </summary>
	[System.Serializable]
	public class TileEventFilter
	{
		public string tileUid;
		public StringCondition tileUidCondition;
		public TileEvent.Type eventType = TileEvent.Type.enter;
		public TileEventFilterTileGroup tileConditions = new TileEventFilterTileGroup();
		public TileEventFilterCharacterGroup characterConditions = new TileEventFilterCharacterGroup();
		public TileEventFilterEnemyGroup enemyConditions = new TileEventFilterEnemyGroup();
		public TileEventFilterPlayerGroup playerConditions = new TileEventFilterPlayerGroup();
		public TileEventFilterPlayerQueueGroup playerQueueConditions = new TileEventFilterPlayerQueueGroup();

		/// <summary>
		/// Init is virtual and called from the base constructor, so a subclass override runs before
		/// that subclass's own constructor body.
		/// </summary>
		public TileEventFilter() {
			Init ();
		}

		public virtual void Init() {
		}
	}

	/// <summary>
	/// Non-generic subclass so the inspector can serialize the UnityEvent that takes a TileEvent.
	/// </summary>
	[System.Serializable]
	public class TriggerWithTileParam : UnityEvent<TileEvent> {}
	
	/// <summary>
	/// One entry of autoTriggers: the event fires only when filterCondition passes.
	/// </summary>
	[System.Serializable]
	public class TileEventTriggerCheck
	{
		public TileEventFilter filterCondition;
		public TriggerWithTileParam triggerWithTileParam;
	}

	/// <summary>
	/// Stored in GroundTile.eventListeners; the filter is handed back to TriggerTileEvent along
	/// with each event.
	/// </summary>
	[System.Serializable]
	public class TileEventListenerWithFilters
	{
		public TileEventListener eventListener;
		public TileEventFilter eventFilter;
	}

	/// <summary>
	/// any skips the check, yes requires the condition and no forbids it.
	/// </summary>
	public enum BoolFilter { any, yes, no};
	public enum StringCondition { equals, notEquals};
	/// <summary>
	/// yes means every group accepted; any other value names the group that rejected the event.
	/// </summary>
	public enum PassFilters { yes, eventType, tile, tileTargetGameObject, tileTileGameObject, character, enemy, player, playerStatus, playerQueue };

	public bool debug = false;
	/// <summary>
	/// Checked only through AutoTriggerTileEvent, which GroundTile calls on its own listener.
	/// </summary>
	public TileEventTriggerCheck[] autoTriggers;

	
	/// <summary>
	/// The debug print dereferences both the target and tile GameObjects of the event.
	/// </summary>
	public void TriggerTileEvent(TileEvent tileEvent, TileEventFilter tileEventFilterCondition) {
		if (debug) print ("TileEventListener " + gameObject.name + " event received: '" + tileEvent.targetGameObject.name + "' " + tileEvent.type + " '" + tileEvent.tileGameObject.name + "'");

		string reasonText = string.Empty;
		PassFilters passFilters = CheckFilters (tileEventFilterCondition, tileEvent, out reasonText);

		// SendMessage reaches every component on this GameObject with a matching method, including
		// the empty handlers below, and DontRequireReceiver suppresses the error when none exists.
		if (passFilters == PassFilters.yes) {
			SendMessage("OnTileEvent", tileEvent, SendMessageOptions.DontRequireReceiver);
			// The generic OnTileEvent is always sent first; other event types get no specific
			// message.
			switch (tileEvent.type) {
			case TileEvent.Type.enter:
				SendMessage("OnTileEventEnter", tileEvent, SendMessageOptions.DontRequireReceiver);
				break;
			case TileEvent.Type.exit:
				SendMessage("OnTileEventExit", tileEvent, SendMessageOptions.DontRequireReceiver);
				break;
			}
		}
		else if (debug == true && passFilters != PassFilters.eventType) {
			// Event type mismatches are expected for most filters, so they are not reported.
			print ("TileEventListener EVENT RECEIVED " + tileEvent.uid + " >> dispatched KO (Don't match filters, reason: " + passFilters + ")");
		}
	}

	/// <summary>
	/// Each matching trigger fires, so one event can invoke several UnityEvents in array order.
	/// </summary>
	public void AutoTriggerTileEvent(TileEvent tileEvent) {
		// Counts every entry, including rejected ones, so debug output gives the trigger's index
		// in the array.
		int i = 0;
		foreach (TileEventTriggerCheck autoTrigger in autoTriggers) {
			TileEventFilter filterCondition = autoTrigger.filterCondition;

			string reasonText = string.Empty;
			PassFilters passFilters = CheckFilters (filterCondition, tileEvent, out reasonText);

			if (passFilters == PassFilters.yes) {
				autoTrigger.triggerWithTileParam.Invoke (tileEvent);
				if (debug == true) print ("TileEventListener AUTOTRIGGER EVENT " + tileEvent.uid + " >> dispatched OK #" + i);
			}
			else if (debug == true) {
				debugAutoTriggerKO (i, passFilters, reasonText, filterCondition, tileEvent);
			}

			i++;
		}
	}

	/// <summary>
	/// Skips eventType rejections for the same reason as TriggerTileEvent and prefixes any detail
	/// text with a comma.
	/// </summary>
	protected void debugAutoTriggerKO(int triggerNum, PassFilters reason, string reasonText, TileEventFilter filterCondition, TileEvent tileEvent) {
		if (reason == PassFilters.eventType) return;

		if (reasonText.Length > 0) {
			reasonText = ", " + reasonText;
		}

		print ("TileEventListener AUTOTRIGGER EVENT " + tileEvent.uid + " >> dispatched KO! #" + triggerNum + " (Don't match filters, reason: " + reason + reasonText + ")");
	}

	/// <summary>
	/// Evaluates the filter groups in a fixed order (uid and event type, tile, character, enemy,
	/// player, queue) and returns the first group that rejects the event, or yes if every group
	/// passes. A null filter always passes. Inside a group later checks overwrite earlier ones, so
	/// the reported reason comes from the last failing check in that group and the text from the
	/// last one that sets it.
	/// </summary>
	public static PassFilters CheckFilters(TileEventFilter filterCondition, TileEvent tileEvent, out string passFiltersText) {
		// Stays empty unless a check that sets explanatory text fails; the tile object, character,
		// enemy and queue checks set none.
		passFiltersText = string.Empty;

		PassFilters passFilters = PassFilters.yes;
		if (filterCondition == null) {
			return (passFilters);
		}

		// Every later group runs only while the result is still yes, so evaluation stops at the
		// first rejecting group.
		if (passFilters == PassFilters.yes) {
			if (filterCondition.tileUid != null && filterCondition.tileUid.Length > 0) {
				
				if (filterCondition.tileUidCondition == StringCondition.equals && filterCondition.tileUid != tileEvent.uid) {
					passFilters = PassFilters.tile;
					passFiltersText = "uid doesn't match. received=" + tileEvent.uid + " / expected=" + filterCondition.tileUid;
				}
				
				if (filterCondition.tileUidCondition == StringCondition.notEquals && filterCondition.tileUid == tileEvent.uid) {
					passFilters = PassFilters.tile;
					passFiltersText = "uid matches. received=" + tileEvent.uid + " / expected!=" + filterCondition.tileUid;
				}
				
			}
			// Event type any in the filter accepts every event type. A mismatch here replaces a
			// tile uid failure, so the debug output suppresses eventType rejections and an
			// unmatched uid may go unreported.
			if (filterCondition.eventType != TileEvent.Type.any && filterCondition.eventType != tileEvent.type) {
				passFilters = PassFilters.eventType;
			}
			
		}
		if (passFilters == PassFilters.yes) {
			// The target also passes when the filter object is a direct child or the direct parent
			// of the event target; for example a filter naming a child of the event's target
			// passes, but a grandchild fails.
			if (filterCondition.tileConditions.targetGameObject != null && filterCondition.tileConditions.targetGameObject != tileEvent.targetGameObject) {

				bool isHijo = false;
				foreach (Transform child in tileEvent.targetGameObject.transform) {
					if (child.gameObject == filterCondition.tileConditions.targetGameObject) {
						isHijo = true;
					}
				}
				
				bool isParent = false;
				if (tileEvent.targetGameObject.transform.parent != null && tileEvent.targetGameObject.transform.parent.gameObject == filterCondition.tileConditions.targetGameObject) {
					isParent = true;
				}
				
				if (isHijo == false && isParent == false) {
					passFiltersText = "targetGameObject doesn't match. received=" + tileEvent.targetGameObject.name + " / expected=" + filterCondition.tileConditions.targetGameObject.name;
					passFilters = PassFilters.tileTargetGameObject;
				}
			}
			// Requires the exact tile GameObject, with no parent or child tolerance.
			if (filterCondition.tileConditions.tileGameObject != null && filterCondition.tileConditions.tileGameObject != tileEvent.tileGameObject) {
				passFiltersText = "tileGameObject doesn't match. received=" + tileEvent.tileGameObject.name + " / expected=" + filterCondition.tileConditions.tileGameObject.name;
				passFilters = PassFilters.tileTileGameObject;
			}
			// Both component checks report only tile, with no text.
			if (filterCondition.tileConditions.groundTile != null && filterCondition.tileConditions.groundTile != tileEvent.groundTile) {
				passFilters = PassFilters.tile;
			}
			if (filterCondition.tileConditions.zoneTile != null && filterCondition.tileConditions.zoneTile != tileEvent.zoneTile) {
				passFilters = PassFilters.tile;
			}
			
		}
		if (passFilters == PassFilters.yes) {
			// With no, any event carrying a character is rejected.
			if (filterCondition.characterConditions.mustBeCharacter == BoolFilter.no && tileEvent.character != null) {
				passFilters = PassFilters.character;
			}
			if (filterCondition.characterConditions.mustBeCharacter == BoolFilter.yes) {
				if (tileEvent.character == null) {
					passFilters = PassFilters.character;
				}
				else {
					if (filterCondition.characterConditions.characterObject != null && filterCondition.characterConditions.characterObject != tileEvent.character) {
						passFilters = PassFilters.character;
					}
					if (filterCondition.characterConditions.uid != null && filterCondition.characterConditions.uid.Length > 0) {
						if (filterCondition.characterConditions.uidCondition == StringCondition.equals && filterCondition.characterConditions.uid != tileEvent.character.uid) {
							passFilters = PassFilters.character;
						}
						if (filterCondition.characterConditions.uidCondition == StringCondition.notEquals && filterCondition.characterConditions.uid == tileEvent.character.uid) {
							passFilters = PassFilters.character;
						}
					}
				}
			}
			
		}
		if (passFilters == PassFilters.yes) {
			// Both enemy checks below compare against the event's character field, not its enemy
			// field.
			if (filterCondition.enemyConditions.mustBeEnemy == BoolFilter.no && tileEvent.enemy != null) {
				passFilters = PassFilters.enemy;
			}
			if (filterCondition.enemyConditions.mustBeEnemy == BoolFilter.yes) {
				if (tileEvent.enemy == null) {
					passFilters = PassFilters.enemy;
				}
				else {
					if (filterCondition.enemyConditions.enemyOject != null && filterCondition.enemyConditions.enemyOject != tileEvent.character) {
						passFilters = PassFilters.enemy;
					}
					if (filterCondition.enemyConditions.uid != null && filterCondition.enemyConditions.uid.Length > 0 && filterCondition.enemyConditions.uid != tileEvent.character.uid) {
						passFilters = PassFilters.enemy;
					}
				}
			}
			
		}
		if (passFilters == PassFilters.yes) {

			// The uid checks in this group read the event's character uid, not a field of the
			// player.
			if (filterCondition.playerConditions.mustBePlayer == BoolFilter.no && tileEvent.player != null) {
				passFilters = PassFilters.player;
			}
			if (filterCondition.playerConditions.mustBePlayer == BoolFilter.yes) {
				if (tileEvent.player == null) {
					passFilters = PassFilters.player;
				}
				else {
					if (filterCondition.playerConditions.playerObject != null && filterCondition.playerConditions.playerObject != tileEvent.player) {
						passFilters = PassFilters.player;
					}
					if (filterCondition.playerConditions.uid != null && filterCondition.playerConditions.uid.Length > 0) {
						if (filterCondition.playerConditions.uidCondition == StringCondition.equals && filterCondition.playerConditions.uid != tileEvent.character.uid) {
							passFilters = PassFilters.player;
						}
						if (filterCondition.playerConditions.uidCondition == StringCondition.notEquals && filterCondition.playerConditions.uid == tileEvent.character.uid) {
							passFilters = PassFilters.player;
						}
					}
					// This is the only player check that sets text, so a failing status check is
					// what appears in debug output.
					if (filterCondition.playerConditions.status != Player.Status.none && tileEvent.player.status != filterCondition.playerConditions.status) {
						passFilters = PassFilters.playerStatus;
						passFiltersText = "player.status doesn't match. received=" + tileEvent.player.status + " / expected=" + filterCondition.playerConditions.status;
					}
					// For example isFirstLeader set to no rejects the event when the player
					// reports isFirstLeader true.
					if (filterCondition.playerConditions.isFirstLeader != BoolFilter.any) {
						if (filterCondition.playerConditions.isFirstLeader == BoolFilter.yes) {
							if (tileEvent.player.isFirstLeader() == false) {
								passFilters = PassFilters.player;
							}
						}
						if (filterCondition.playerConditions.isFirstLeader == BoolFilter.no) {
							if (tileEvent.player.isFirstLeader() == true) {
								passFilters = PassFilters.player;
							}
						}
					}
					if (filterCondition.playerConditions.isLastFollower != BoolFilter.any) {
						if (filterCondition.playerConditions.isLastFollower == BoolFilter.yes) {
							if (tileEvent.player.isLastFollower() == false) {
								passFilters = PassFilters.player;
							}
						}
						if (filterCondition.playerConditions.isLastFollower == BoolFilter.no) {
							if (tileEvent.player.isLastFollower() == true) {
								passFilters = PassFilters.player;
							}
						}
					}
				}
			}
			
		}
		if (passFilters == PassFilters.yes) {
			// With no, any player event is rejected, regardless of queue size.
			if (filterCondition.playerQueueConditions.mustBeQueue == BoolFilter.no && tileEvent.player != null) {
				passFilters = PassFilters.playerQueue;
			}
			if (filterCondition.playerQueueConditions.mustBeQueue == BoolFilter.yes) {
				if (tileEvent.player == null) {
					passFilters = PassFilters.playerQueue;
				}
				else {
					// For example minQueueSize 2 and maxQueueSize 4 with a queue of 5 players
					// fails the upper bound.
					List<Player> queue = tileEvent.player.GetPlayersQueue ();
					if (filterCondition.playerQueueConditions.minQueueSize > 0 && queue.Count < filterCondition.playerQueueConditions.minQueueSize) {
						passFilters = PassFilters.playerQueue;
					}
					if (filterCondition.playerQueueConditions.maxQueueSize > 0 && queue.Count > filterCondition.playerQueueConditions.maxQueueSize) {
						passFilters = PassFilters.playerQueue;
					}
					// equals requires a queued player whose character has containsUid, and
					// notEquals requires that none has it.
					if (filterCondition.playerQueueConditions.containsUid != null && filterCondition.playerQueueConditions.containsUid.Length > 0) {
						bool foundPlayer = false;
						foreach (Player player in queue) {
							if (player.myCharacter.uid == filterCondition.playerQueueConditions.containsUid) {
								foundPlayer = true;
								break;
							}
						}
						if (filterCondition.playerQueueConditions.uidCondition == StringCondition.equals && foundPlayer == false) {
							passFilters = PassFilters.playerQueue;
						}
						if (filterCondition.playerQueueConditions.uidCondition == StringCondition.notEquals && foundPlayer == true) {
							passFilters = PassFilters.playerQueue;
						}
					}
				}
			}
			
		}

		return (passFilters);
	}
	
	/// <summary>
	/// Empty receivers that match the SendMessage names used above.
	/// </summary>
	public void OnTileEvent(TileEvent tileEvent) {
	}
	public void OnTileEventEnter(TileEvent tileEvent) {
	}
	public void OnTileEventExit(TileEvent tileEvent) {
	}
}
