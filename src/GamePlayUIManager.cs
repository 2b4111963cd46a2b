/*
 * Drives the gameplay HUD: a row of player slots, the level title and an on-screen direction pad.
 * Start binds players to slots once. Afterwards Update, every 0.25 s of unscaled time, calls
 * CronRepositionSlots, which orders slots as leader, then the leader's chain of followers, then
 * the rest by distance, and flags the slots whose index changed. RepositionSlots animates the
 * flagged slots out, moves them to their new row and back. Public setters record press and hover
 * state, which Update turns into Animator triggers.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class GamePlayUIManager : MonoBehaviour
{
	public bool debug = false;
	public GameManager gameManager;

	public GameObject graphicsObject;
	public TextMeshProUGUI textLevel;

	/// <summary>
	/// Copied from the level manager's allPlayers in Start.
	/// </summary>
	public Player[] activePlayers;
	public List<PlayerSlot> playerSlots;
	public List<PlayerSlot> activePlayerSlots;
    /// <summary>
    /// Starts as the first bound slot; CronRepositionSlots reuses it as the end of the follower
    /// chain it builds.
    /// </summary>
    protected PlayerSlot leaderPlayerSlot;

    /// <summary>
    /// Slot order from the last CronRepositionSlots pass, which RepositionSlots walks.
    /// </summary>
    [HideInInspector]
    public List<PlayerSlot> orderedActivePlayerSlots;
    /// <summary>
    /// When non-empty, these players are bound in this order and the order is never recomputed.
    /// </summary>
    public List<Player> forcedOrderedActivePlayers;
    [HideInInspector]
    public List<PlayerSlot> forcedOrderedActivePlayerSlots;

	/// <summary>
	/// Initial local position of each bound slot by index; a moved slot takes its y and z from the
	/// entry at its new index.
	/// </summary>
	[HideInInspector]
	public List<Vector3> activePlayerSlotsPositions;

	/// <summary>
	/// Next unscaled time for a reposition check; the initial value delays the first check to one
	/// second.
	/// </summary>
	public float cronRepositionSlotsTime = 1.0f;

	public Dialogue.LocalizedSentence[] localizedSentences;

	public GameObject controlsPanel;
	public Button buttonFront;
	public Button buttonBack;
	public Button buttonLeft;
	public Button buttonRight;
	/// <summary>
	/// True while RepositionSlots runs; CronRepositionSlots skips its pass meanwhile.
	/// </summary>
	protected bool doingReposition;
    /// <summary>
    /// Skips exactly one reposition pass; CronRepositionSlots clears it.
    /// </summary>
    [HideInInspector]
    public bool skipReposition;

    protected bool firstRepositionSlotsCompleted = false;

	/// <summary>
	/// A direction counts as pressed when controlPressed and that direction's hover flag are both
	/// set.
	/// </summary>
	protected bool controlPressed = false;
	protected bool frontHover = false;
	protected bool backHover = false;
	protected bool leftHover = false;
	protected bool rightHover = false;

	public void Log(string msg)
	{
		if (debug)
		{
			Debug.Log("GamePlayUIManager: " + msg + " t" + Time.time);
		}

	}

	//Initialization functions..............................

	public void Awake()
	{
	}

	// Use this for initialization
	public void Start()
	{
		gameManager = GameManager.Instance;

		firstRepositionSlotsCompleted = false;

		doingReposition = false;

		activePlayers = GameManager.Instance.gameScenePlayLevelManager.allPlayers;
		Log("Active players: " + activePlayers.Length);

		Initialize();

		// The HUD is shown only if a player is already active.
		if (gameManager.gameScenePlayLevelManager.activePlayer != null)
		{
			Display();
		}
		else
		{
			Hide();
		}

		CancelInvoke();
		controlsPanel.SetActive(true);
	}

	public void EnablePlayerSelector()
	{
		foreach (PlayerSlot ps in playerSlots)
		{
			ps.gameObject.SetActive(true);
		}
	}

	public void DisablePlayerSelector()
	{
		foreach (PlayerSlot ps in playerSlots)
		{
			ps.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Binds players to slots and writes the level title. Without forced players, slots are bound
	/// only when more than one player exists, so a single player leaves activePlayerSlots empty;
	/// binding stops at the smaller of the player and slot counts.
	/// </summary>
	protected void Initialize()
	{
		Log("Initialize...");
		activePlayerSlots = new List<PlayerSlot>();
		activePlayerSlotsPositions = new List<Vector3>();
		foreach (PlayerSlot playerSlot in playerSlots)
		{
            playerSlot.gameObject.SetActive(true);
            playerSlot.container.SetActive(false);
			playerSlot.gameObject.SetActive(true);
		}

		if (forcedOrderedActivePlayers.Count == 0)
		{
			//Distribte players at the sides of the panel
			if (activePlayers.Length > 1)
			{
				for (int j = 0; j < activePlayers.Length && j < playerSlots.Count; j++)
				{
					playerSlots[j].uiManager = this;
					playerSlots[j].SetPlayer(activePlayers[j]);
					playerSlots[j].gameObject.SetActive(true);
					playerSlots[j].container.SetActive(false);
					// A position of -1 never equals an index, so the first reposition pass flags
					// every bound slot.
					playerSlots[j].position = -1;
					playerSlots[j].newPosition = j;
					activePlayerSlotsPositions.Add(playerSlots[j].GetComponent<RectTransform>().localPosition);
					activePlayerSlots.Add(playerSlots[j]);
				}
			}
		}
		else
		{
			for (int j = 0; j < forcedOrderedActivePlayers.Count; j++)
			{
				playerSlots[j].uiManager = this;
				playerSlots[j].SetPlayer(forcedOrderedActivePlayers[j]);
				playerSlots[j].gameObject.SetActive(true);
				playerSlots[j].container.SetActive(false);
				playerSlots[j].position = -1;
				playerSlots[j].newPosition = j;
				activePlayerSlotsPositions.Add(playerSlots[j].GetComponent<RectTransform>().localPosition);
				activePlayerSlots.Add(playerSlots[j]);
				// This list then serves as the slot order in CronRepositionSlots.
				forcedOrderedActivePlayerSlots.Add(playerSlots[j]);
			}
		}
		if (activePlayerSlots.Count > 0)
		{
			leaderPlayerSlot = activePlayerSlots[0];
		}

		//Display current Level
		Dialogue.Locale locale = GameManager.Instance.locale;
		string localizedTitle = DialogueManager.GetLocalizedSentence(locale, localizedSentences);
		Level level = GameManager.Instance.gameScenePlayLevelManager.currentLevel;
		// E.g. a localized title Level and level 3 give Level 03, followed by a colon and the
		// localized level name when that name is not empty.
		textLevel.text = localizedTitle + " " + level.levelNumber.ToString("00");
		string levelName = level.GetLocalizedName();
		if (levelName != string.Empty)
		{
			textLevel.text += ": " + levelName;
		}
	}

	/// <summary>
	/// Recomputes the slot order and flags slots to move. Nothing happens with no active player,
	/// during an animation, or once after skipReposition; with one slot or none the order is simply
	/// activePlayerSlots.
	/// </summary>
	protected void CronRepositionSlots()
	{
		if (gameManager.gameScenePlayLevelManager.activePlayer == null)
		{
			return;
		}
		if (doingReposition)
		{
			return;
		}
        if (skipReposition)
        {
            skipReposition = false;
            return;
        }
		if (activePlayerSlots.Count <= 1)
		{
			orderedActivePlayerSlots = activePlayerSlots;
			return;
		}
		if (!firstRepositionSlotsCompleted)
		{
			Log("Doing first reposition");
		}
		else
		{
			Log("Checking reposition");
		}

		orderedActivePlayerSlots = new List<PlayerSlot>();

		// Falls back to the first slot when no slot has leader status.
		leaderPlayerSlot = activePlayerSlots[0];
		foreach (PlayerSlot ps in activePlayerSlots)
		{
			if (ps.playerStatus == Player.Status.leader)
			{
				leaderPlayerSlot = ps;
			}
		}

		int i = 0;
		if (forcedOrderedActivePlayerSlots.Count == 0)
		{
			//Set the active leader to the first place of the list
			orderedActivePlayerSlots.Add(leaderPlayerSlot);
			//Adding thos player slots following the leader
			for (; orderedActivePlayerSlots.Count < activePlayerSlots.Count && i < orderedActivePlayerSlots.Count; i++)
			{
				// Each pass appends the slot whose player follows the current chain end and makes
				// it the new end; a pass that adds nothing lets i catch up with the count and
				// stops the loop. E.g. B follows A and C follows B: order A, B, C.
				foreach (PlayerSlot playerslot in activePlayerSlots)
				{
					if (playerslot != leaderPlayerSlot && playerslot.player.GetLeader() == leaderPlayerSlot.player)
					{
						orderedActivePlayerSlots.Add(playerslot);
						leaderPlayerSlot = playerslot;
						break;
					}
				}
			}
			//Adding the rest of player slots
			i = 0;
			// Remaining slots are appended nearest first, one per pass, all measured from the last
			// chained player, for at most 20 passes.
			for (; orderedActivePlayerSlots.Count < activePlayerSlots.Count && i < 20; i++)
			{
				float minDist = float.PositiveInfinity;
				PlayerSlot psFound = null;
				foreach (PlayerSlot playerslot in activePlayerSlots)
				{
					if (!orderedActivePlayerSlots.Contains(playerslot))
					{
						// Compares the last chained player's world position with this player's.
						float dist = Vector3.Distance(leaderPlayerSlot.player.gameObject.transform.position, playerslot.player.gameObject.transform.position);
						if (dist < minDist)
						{
							minDist = dist;
							psFound = playerslot;
						}
					}
				}
				if (psFound != null)
				{
					orderedActivePlayerSlots.Add(psFound);
				}
			}
		}
        else
        {
            // The forced order is used as is, as the same list object.
            orderedActivePlayerSlots = forcedOrderedActivePlayerSlots;
        }

        //Indica si es necesario reordenar las miniaturas a solicitud del usuario
        Log("Reposition ---------------");
		bool doReposition = false;
		i = 0;
		foreach (PlayerSlot ps in orderedActivePlayerSlots)
		{
			// A slot moves if its index changed, or if it is leader or following and its container
			// was never shown; e.g. a slot at position 2 now ordered first gets newPosition 0.
			if (ps.position != i || ((ps.playerStatus == Player.Status.leader || ps.playerStatus == Player.Status.followingLeader) && !ps.containerInitialized))
			{ 
				doReposition = true;
				ps.requiresReposition = true;
				ps.newPosition = i;
			}
			else
			{
				ps.requiresReposition = false;
				ps.newPosition = ps.position;
			}
			Log("  #" + i + " = " + ps.player.gameObject.name);
			i++;
		}
		//Repositioning slots to their new positions
		if (doReposition)
		{
			StopCoroutine("RepositionSlots");
			firstRepositionSlotsCompleted = true;
			// Each flagged slot slides 100 units along x, taking 0.25 s each way.
			StartCoroutine(RepositionSlots(new Vector3(100, 0, 0), 0.25f));
		}
	}

	/// <summary>
	/// Each flagged slot slides out after 0.1 s times its place in the order. When that tween
	/// completes, the slot shows or hides its container, jumps to the y and z recorded for its new
	/// index and slides back.
	/// </summary>
	protected IEnumerator RepositionSlots(Vector3 displacement, float animationTime)
	{
		if (doingReposition)
		{
			yield return null;
		}

		Log("Repositioning slots...");
		doingReposition = true;

		int j = 0;

        //Moving current tiles to reposition current slots
        float delaySeconds = 0.1f;
        foreach (PlayerSlot playerSlot in orderedActivePlayerSlots)
        {
            if (playerSlot.requiresReposition)
            {
                playerSlot.doingReposition = true;
                Log("Repositioning " + playerSlot.player.gameObject.name + " from " + playerSlot.position + " to " + playerSlot.newPosition + " " + playerSlot.playerStatus);
                // Updated at once so the next check does not flag this slot again.
                playerSlot.position = playerSlot.newPosition;
                playerSlot.gameObject.transform.DOLocalMove(playerSlot.gameObject.transform.localPosition - displacement, animationTime, false).SetDelay(delaySeconds * j).OnComplete(() =>
                {
                    // Containers open only for leader or following slots and close for slots whose
                    // status is none.
                    if (leaderPlayerSlot != null && !playerSlot.container.activeInHierarchy)
                    {
                        if (playerSlot.playerStatus == Player.Status.leader || playerSlot.playerStatus == Player.Status.followingLeader)
                        {

                            playerSlot.container.SetActive(true);
							playerSlot.containerInitialized = true;
						}
                    }
					else if (playerSlot.playerStatus == Player.Status.none)
					{
						playerSlot.container.SetActive(false);
						playerSlot.containerInitialized = false;
					}

                    RectTransform rt = playerSlot.GetComponent<RectTransform>();
                    if (activePlayerSlotsPositions.Count > playerSlot.newPosition)
                    {
                        // x is kept so that sliding back by the displacement returns the slot to
                        // its original column.
                        Vector3 pos = new Vector3(rt.localPosition.x, activePlayerSlotsPositions[playerSlot.newPosition].y, activePlayerSlotsPositions[playerSlot.newPosition].z);
                        rt.localPosition = pos;
                        playerSlot.gameObject.transform.DOLocalMove(playerSlot.gameObject.transform.localPosition + displacement, animationTime, false);
                    }
                });
            }
            // j counts every slot, flagged or not, so the delays follow the order.
            j++;
        }

        //Waiting until animation completes
        yield return new WaitForSeconds(animationTime * 2 + delaySeconds * j );

		// The wait, e.g. 0.25 × 2 + 0.1 × 3 = 0.8 s for three slots, covers the last slot's delay
		// and both slides; as scaled time it holds while timeScale is 0.
		if (doingReposition)
		{
			Log("Repositioning completed");
			doingReposition = false;
		}
        foreach(PlayerSlot playerSlot in orderedActivePlayerSlots)
        {
            playerSlot.doingReposition = false;
        }
    }

	//Public functions............................

	public void Display()
	{
		graphicsObject.SetActive(true);
		// Clearing the press keeps it from carrying over when the HUD is shown or hidden.
		controlPressed = false;
	}

	public void Hide()
	{
		graphicsObject.SetActive(false);
		controlPressed = false;
	}

	public bool DisplayIfPlayerActive()
	{
		// The check on gameManager also fails for a destroyed object; the result tells whether the
		// HUD was shown.
		if (gameManager && gameManager.gameScenePlayLevelManager != null && gameManager.gameScenePlayLevelManager.activePlayer != null)
		{
			Display();
			return true;
		}
		return false;
	}

	public void Toggle()
	{
		// activeSelf ignores parent objects, so the toggle follows this object's own flag.
		if (graphicsObject.activeSelf)
		{
			Hide();
		}
		else
		{
			DisplayIfPlayerActive();
		}
	}

	//Buttons functions
	public bool isFrontPressed()
	{
		// Pressed only while the panel is visible, a press is held and this direction is hovered.
		return controlsPanel.activeInHierarchy && controlPressed && frontHover;
	}

	public bool isBackPressed()
	{
		return controlsPanel.activeInHierarchy && controlPressed && backHover;
	}

	public bool isLeftPressed()
	{
		return controlsPanel.activeInHierarchy && controlPressed && leftHover;
	}

	public bool isRightPressed()
	{
		return controlsPanel.activeInHierarchy && controlPressed && rightHover;
	}

	public void SetPressed()
	{
		controlPressed = true;
	}

	public void UnSetPressed()
	{
		controlPressed = false;
	}

	/// <summary>
	/// Each hover setter clears the other three, so at most one direction is hovered.
	/// </summary>
	public void SetFrontHover()
	{
		frontHover = true;
		backHover = false;
		leftHover = false;
		rightHover = false;
	}

	public void SetBackHover()
	{
		frontHover = false;
		backHover = true;
		leftHover = false;
		rightHover = false;
	}

	public void SetLeftHover()
	{
		frontHover = false;
		backHover = false;
		leftHover = true;
		rightHover = false;
	}

	public void SetRightHover()
	{
		frontHover = false;
		backHover = false;
		leftHover = false;
		rightHover = true;
	}
	public void UnSetHover()
	{
		frontHover = false;
		backHover = false;
		leftHover = false;
		rightHover = false;
	}

	private void Update()
	{
		if (isActiveAndEnabled && gameObject.activeInHierarchy)
		{
			//Check periodically and do the reposition
			if (cronRepositionSlotsTime < Time.unscaledTime)
			{
				// The timer runs on unscaled time, so reposition checks continue while the game is
				// paused.
				cronRepositionSlotsTime = Time.unscaledTime + 0.25f;
				CronRepositionSlots();
			}

			//Test controls buttons
			if (isFrontPressed())
			{
				// Each frame sets Pressed or Normal on every visible button's Animator to mirror
				// its pressed state.
				if (buttonFront.gameObject.activeInHierarchy)
				{
					buttonFront.GetComponent<Animator>().SetTrigger("Pressed");
				}
			}
			else
			{
				if (buttonFront.gameObject.activeInHierarchy)
				{
					buttonFront.GetComponent<Animator>().SetTrigger("Normal");
				}
			}
			if (isBackPressed())
			{
				if (buttonBack.gameObject.activeInHierarchy)
				{
					buttonBack.GetComponent<Animator>().SetTrigger("Pressed");
				}
			}
			else
			{
				if (buttonBack.gameObject.activeInHierarchy)
				{
					buttonBack.GetComponent<Animator>().SetTrigger("Normal");
				}
			}
			if (isLeftPressed())
			{
				if (buttonLeft.gameObject.activeInHierarchy)
				{
					buttonLeft.GetComponent<Animator>().SetTrigger("Pressed");
				}
			}
			else
			{
				if (buttonLeft.gameObject.activeInHierarchy)
				{
					buttonLeft.GetComponent<Animator>().SetTrigger("Normal");
				}
			}
			if (isRightPressed())
			{
				if (buttonRight.gameObject.activeInHierarchy)
				{
					buttonRight.GetComponent<Animator>().SetTrigger("Pressed");
				}
			}
			else
			{
				if (buttonRight.gameObject.activeInHierarchy)
				{
					buttonRight.GetComponent<Animator>().SetTrigger("Normal");
				}
			}
		}
	}
}
