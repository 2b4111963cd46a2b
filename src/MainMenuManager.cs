/*
 * Main menu scene controller. On Awake it resets the time scale, picks the localized subtitle, and
 * shows either a login panel with the user's avatar or an external panel, depending on whether the
 * API is ready and internal. Button handlers fade to other scenes or open store and web URLs, and
 * Play also posts a game-start stat when the API is ready.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using static Dialogue;
using LeChuckAPI.Api;

public class MainMenuManager : GameSceneManager
{
        public Image userImage;
        public GameObject panelLogin;
        public GameObject panelLoginButton;
        public GameObject panelExternal;
        public SceneFader sceneFader;
        public Button playButton;
        public Image subtitle;
        public LocalizedSprite[] localizedSubtitles;

        protected override void Awake() {
                base.Awake();
                Time.timeScale = 1;

                this.Initialize();
        }

        public void Play()
        {
                // The fade starts at once; the stat below is posted alongside it, and its callback
                // does not touch the scene change.
                sceneFader.FadeTo(GameManager.Instance.GetLevelManagerName());

                if (GameManager.Instance.IsLechuckApiReady()) {
                        // Posts the game-start stat with value 1; the callback runs CallbackStart,
                        // which is empty.
                        GameManager.Instance.lechuck.api.putStat((StatPut put) => {
                                this.CallbackStart();
                        }, GameManager.Instance.statGameStart, 1, true);
                }
        }

        protected void CallbackStart()
        {
        }

        public void ViewIntro()
        {
                sceneFader.FadeTo(GameManager.Instance.GetIntroSceneName());
        }

        public void Achievements() {
                sceneFader.FadeTo(GameManager.Instance.GetAchievementsSceneName());
        }

        public void Credits()
        {
                sceneFader.FadeTo(GameManager.Instance.GetCreditsSceneName());
        }

        public void Settings()
        {
                sceneFader.FadeTo(GameManager.Instance.GetSettingsSceneName());
        }

        public void OpenUrl(string url) {
                Application.OpenURL(url);
        }

        public void SelrivoWeb()
        {
                this.OpenUrl(GameManager.Instance.GetLocalizedMJUrl());
        }

        public void AppleStore()
        {
                this.OpenUrl(GameManager.Instance.urlAppleStore);
        }

        public void GoogleStore()
        {
                this.OpenUrl(GameManager.Instance.urlGooglePlay);
        }

        protected void Initialize()
        {
                Locale locale = GameManager.Instance.locale;
                this.subtitle.sprite = DialogueManager.GetLocalizedSprite(locale, this.localizedSubtitles);

                // The play button's animator always gets starred set to true on entry.
                this.playButton.GetComponent<Animator>().SetBool("starred", true);
                // The login panel needs both a ready API and an internal API; every other case
                // shows only the external panel.
                if (GameManager.Instance.IsLechuckApiReady() && GameManager.Instance.lechuck.api.apiInfo.isInternal) {
                        this.panelLogin.SetActive(true);
                        this.panelExternal.SetActive(false);

                        this.SetUserAvatar();

                        // Guests see the login button; signed-in users do not.
                        if (GameManager.Instance.lechuck.api.currentUser.isGuest)
                        {
                                this.panelLoginButton.SetActive(true);
                        }
                        else
                        {
                                this.panelLoginButton.SetActive(false);
                        }
                } else {
                        this.panelLogin.SetActive(false);
                        this.panelExternal.SetActive(true);
                }
        }

        public void SetUserAvatar()
        {
                // The avatar is fetched only when the API reports ready; otherwise the image keeps
                // its current sprite.
                if (GameManager.Instance.lechuck.api.isReady()) {
                        StartCoroutine(LoadAvatarImage());
                }
        }
        
        IEnumerator LoadAvatarImage()
        {
                string avatarUrl = GameManager.Instance.lechuck.api.currentUser.avatarBig;
                
                WWW www = new WWW(avatarUrl);
                yield return www;
                
                // The sprite covers the whole downloaded texture, with its pivot at the
                // bottom-left corner.
                userImage.sprite = Sprite.Create(www.texture, new Rect(0,0,www.texture.width,www.texture.height), new Vector2(0,0));
        }

        public void ShowMJLogin()
        {
                GameManager.Instance.lechuck.api.login();
        }

        [System.Serializable]
        public class MenuSprite
        {
                public string name;
                public Sprite sprite;
        }
}
