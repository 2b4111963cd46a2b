/*
 * Drives one UI slot for a player. Each LateUpdate copies the player's status, turns a leader into
 * the Active slot, and starts a countdown when the player is lost or waiting while the container
 * is shown. After killTimeSeconds the slot calls Kill, which damages the player and shows the dead
 * avatar. Status changes cross-fade the animator to a state named Player plus the status, and a
 * click or the role's switch key hands control to this player through the level manager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;


public class PlayerSlot : MonoBehaviour
{
		public bool debug;

		public string soundOnClick;
		
		[HideInInspector]
		public Player player;
		[HideInInspector]
		public Player.Status playerStatus;
		[HideInInspector]
		public CharacterRole playerRole;
		public GameObject container;
		public Image image;
		public float animationDuration = 0.2f;
		public Animator animator;
		public TextMeshProUGUI text;
		[Range(1, 9)]
		public int killTimeSeconds = 9;
		[HideInInspector]
		public int position;
		[HideInInspector]
		public int newPosition;
		[HideInInspector]
		public GamePlayUIManager uiManager;

        public enum Status
        {
				Idle,
				Active,
				Lost,
				Killed
		}

		private Status status;
		private float lostTime;
		[HideInInspector]
		public bool doingReposition;
		[HideInInspector]
		public bool requiresReposition;
		[HideInInspector]
		public bool containerInitialized;

		protected bool isActive = true;

		void Start()
		{
				status = Status.Idle;
				lostTime = Single.NegativeInfinity;
				position = 0;
				newPosition = 0;
				requiresReposition = true;
		}

		void OnEnable()
		{
				// Plays the state for the current status, for example PlayerIdle, so the animator
				// matches the slot after reactivation.
				animator.Play("Player" + status);
		}

		public void Log(string msg)
		{
				if (debug) {
						Debug.Log("GamePlayUIManager / PlayerSlot " + this.gameObject.name + ": " + msg + " t" + Time.time);
				}
		}

		public void SetPlayer(Player player)
		{
				Log("Set player " + player.myCharacter.role.name);
				this.player = player;
				this.playerRole = this.player.myCharacter.role;
		        if (image != null) {
						image.sprite = playerRole.avatar;
				}
		}

		void LateUpdate()
		{
				// playerStatus still holds last frame's copy here, so a player who died hides the
				// slot one frame later.
				if (status == Status.Killed || player == null || playerStatus == Player.Status.dead) {
						if (isActive) {
								isActive = false;
								this.gameObject.SetActive(false);
						}
						return;
				} else {
						if (!isActive) {
								isActive = true;
								this.gameObject.SetActive(true);
						}
				}

				playerStatus = player.status;

				Status statusCandidate = Status.Idle;

				if (playerStatus == Player.Status.leader) {
						// Se convierte en el activo
						statusCandidate = Status.Active;
						lostTime = float.NegativeInfinity;
				} else if ((playerStatus == Player.Status.lost || playerStatus == Player.Status.waiting && container.gameObject.activeInHierarchy) && lostTime == float.NegativeInfinity) {
						lostTime = Time.time;
				} else if (playerStatus == Player.Status.followingLeader) {
						// Si se había perdido, vuelve a ser libre
						lostTime = float.NegativeInfinity;
				}
					
				if (lostTime != Single.NegativeInfinity) {
						statusCandidate = Status.Lost;
					
						// With killTimeSeconds 9 and lostTime 10, at time 13.7 elapsed is 3 and 6
						// is shown. From time 19 elapsed is 9, the clamp gives 0, and the slot is
						// killed.
						int elapsedTime = Mathf.FloorToInt(Time.time - lostTime);
						int secondsLeft = Mathf.Clamp(killTimeSeconds - elapsedTime, 0, killTimeSeconds);
					
						text.text = secondsLeft.ToString();
					
						if (secondsLeft <= 0) {
								statusCandidate = Status.Killed;
								Kill ();
						}
				}
					
				if (status != statusCandidate) {
						SetStatus(statusCandidate);
				}
		}

		void OnGUI()
		{
				if (uiManager.graphicsObject.activeInHierarchy) {
						Event e = Event.current;
						if (e.type == EventType.KeyDown && isActive && playerRole != null && e.keyCode == playerRole.switchKey) {
								OnPlayerClick ();
						}
				}
		}

		void Kill()
		{
				player.HealthDecrementByLostTime ();
				if (image != null) {
						this.image.sprite = this.playerRole.deadAvatar;
				}
				this.transform.DOShakePosition(2, 5);
		}

		private void SetStatus(Status status)
		{
				Log("new status = " + status);
				this.status = status;
				if (animator != null) {
						if (status == Status.Killed) {
								// Killed fades in half the time, 0.1 s with the default 0.2.
								animator.CrossFade("Player" + status, animationDuration/2);
						} else {
								animator.CrossFade("Player" + status, animationDuration);
						}
						
				}
		}

		public void OnPlayerClick()
		{
				// Switching needs an idle slot that is not being repositioned and a player that is
				// following the leader; the local status is set to leader before the manager
				// switches.
				if (status == Status.Idle && doingReposition == false) {
						if (playerStatus == Player.Status.followingLeader) {
								playerStatus = Player.Status.leader;
								Log("Player " + player.name + " clicked. Switch to it");

								GameManager.Instance.audioManager.PlaySound(soundOnClick);

								uiManager.skipReposition = true;
								GameManager.Instance.gameScenePlayLevelManager.EnablePlayer(player.name);
						}
				} else {
						Debug.Log("Player " + player.name + " clicked (" + status + ") Cannot switch to it");
				}
		}
}
