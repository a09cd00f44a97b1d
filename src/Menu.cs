using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the menu scene: PlayerPrefs holds coins, flag index, username, settings and the last
/// reward date, statu chooses which Photon room the next lobby join leads to, and OpenScreen
/// switches panels by index.
/// </summary>
public class Menu : MonoBehaviour {
    /// <summary>
    /// OnJoinedLobby reads this to pick the next room: a random match for SearchingMatch, roomName
    /// for WaitingFriend and the shared "lobby" room for None; OnJoinedRoom and RewardBtn set
    /// InLobby.
    /// </summary>
    public Statu statu;
    /// <summary>
    /// Panels are addressed by position, so reordering this array changes every OpenScreen call.
    /// The handlers use 1 for settings, 2 at first login, 3 to edit the profile, 4 for the main
    /// menu, 5 for the profile, 6 for match search, 7 to invite, 8 for a received invitation, 9 for
    /// the shop, 10 for the daily reward and 11 for flag choice.
    /// </summary>
    public GameObject[] screens;
    /// <summary>
    /// These four objects are always toggled together: hidden while searching or in a match room,
    /// shown again whenever screen 4 opens from a lobby path.
    /// </summary>
    public GameObject settingsObj;
    public GameObject profileObj;
    public GameObject shopObj;
    public GameObject videoObj;

    public InputField getUsername;
    public InputField getFriendUsername;
    public InputField getTeamName;
    public Transform matchInfoPanel;
    public AudioSource coinSound;
    public Sprite toggleOn;
    public Sprite toggleOff;
    public Image musicImg;
    public Image soundImg;

    /// <summary>
    /// Animated by Update once two players share a match room. The side values start at
    /// MATCH_JOIN_COIN and the pot starts at 0. With a start of 100, a side drains at 40 per second
    /// and reaches 0 after 2.5 s, while the pot grows at 80 per second and reaches 200 in the same
    /// 2.5 s.
    /// </summary>
    private float leftMoney;
    private float rightMoney;
    private float totalMoney;
    /// <summary>
    /// Inviter's name, stored by Invited. AcceptBtn uses it to build roomName and to address
    /// Accepted, and RejectBtn uses it to address Rejected.
    /// </summary>
    private string opName;
    /// <summary>
    /// Name of the hidden room two friends share: the inviter's username followed by the invitee's.
    /// </summary>
    private string roomName;
    private bool menuShown;
    private bool setReward;
    /// <summary>
    /// Keeps the entry fee from being deducted more than once by this Menu instance, because Update
    /// keeps running while the pot stays at 200.
    /// </summary>
    private bool matchPaid;
    /// <summary>
    /// Sprites loaded from Resources, minus "Unknown". The saved "flag" pref is an index into this
    /// list, so the list order decides which sprite an index means.
    /// </summary>
    private List<Sprite> flags;
    private InterstitialAd interstitial;
    private RewardBasedVideoAd rewardBasedVideo;

    public enum Statu {
        None,
        InLobby,
        SearchingMatch,
        WaitingFriend
    }

    private void Start() {
        // Skipping "Unknown" means no index can point at it. Every sprite after it moves down one
        // place.
        var flagArray = Resources.LoadAll<Sprite>("Flags/");
        flags = new List<Sprite>();
        for (var i = 0; i < flagArray.Length; i++)
            if (flagArray[i].name != "Unknown")
                flags.Add(flagArray[i]);
        // GetInt returns 0 for a missing key, so this runs on first launch. It grants the starting
        // coins and picks the flag whose sprite name equals the SystemLanguage name; for example,
        // a sprite named "French" is chosen when the language is SystemLanguage.French. With no
        // match, "flag" stays unset and reads as 0, the first sprite.
        if (PlayerPrefs.GetInt("firstTime") == 0) {
            PlayerPrefs.SetInt("coin", Constants.FIRST_SIGNIN_COIN);
            PlayerPrefs.SetInt("firstTime", 1);
            PlayerPrefs.Save();
            for (var i = 0; i < flags.Count; i++)
                if (flags[i].name == Application.systemLanguage.ToString()) {
                    PlayerPrefs.SetInt("flag", i);
                    PlayerPrefs.Save();
                    break;
                }
        }

        // The pot is not reset here, so it starts from the field default of 0.
        leftMoney = Constants.MATCH_JOIN_COIN;
        rightMoney = Constants.MATCH_JOIN_COIN;
        statu = Statu.None;
        PhotonNetwork.ConnectUsingSettings("0.1");
        // Scene sync stays off in the menu. OnJoinedRoom turns it on only in a match room, so the
        // master's LoadLevel("Match") takes both clients there and leaves lobby visitors alone.
        PhotonNetwork.automaticallySyncScene = false;
        // Without a saved login, the client does not join the lobby automatically; it opens the
        // login screen, and ConnectBtn later calls JoinLobby. With a saved login, it joins under
        // the stored name and OnJoinedLobby then enters the "lobby" room.
        if (PlayerPrefs.GetInt("logined") == 0) {
            PhotonNetwork.autoJoinLobby = false;
            OpenScreen(2);
        }
        else {
            PhotonNetwork.autoJoinLobby = true;
            PhotonNetwork.player.NickName = PlayerPrefs.GetString("username");
            OpenScreen(0);
        }

        CheckMusic();
        CheckSound();
        RequestInterstitial();
        RequestReward();
    }

    /// <summary>
    /// A new ad object is built on every call: at start, after an ad closes, and when a show
    /// attempt finds nothing loaded. The close handler is attached to each new instance.
    /// </summary>
    private void RequestInterstitial() {
        interstitial = new InterstitialAd(Constants.ADMOB_INTERSTITIAL_ID);
        // The "max_ad_content_rating" extra set to "G" asks for general-audience ads only.
        var request = new AdRequest.Builder().AddExtra("max_ad_content_rating", "G").Build();
        interstitial.OnAdClosed += HandleOnAdClosed;

        interstitial.LoadAd(request);
    }

    /// <summary>
    /// RewardBasedVideoAd is a shared instance, so its handler is added once, and removed when the
    /// menu is destroyed.
    /// </summary>
    private void RequestReward() {
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        var request = new AdRequest.Builder().Build();
        if (!setReward) {
            rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
            setReward = true;
        }

        rewardBasedVideo.LoadAd(request, Constants.ADMOB_REWARD_ID);
    }

    /// <summary>
    /// Reloading on close means a fresh interstitial can be ready for the next FindMatchBtn or
    /// InviteFriendBtn.
    /// </summary>
    public void HandleOnAdClosed(object sender, EventArgs args) {
        RequestInterstitial();
    }

    /// <summary>
    /// Adds REWARD_AD_COIN to the saved coins, then preloads the next video so RewardAdBtn can show
    /// it.
    /// </summary>
    public void HandleRewardBasedVideoRewarded(object sender, Reward args) {
        PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + Constants.REWARD_AD_COIN);
        PlayerPrefs.Save();
        RequestReward();
    }

    private void OnDestroy() {
        rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
    }

    private static void HandleNotificationOpened() { }

    // Update is called once per frame
    private void Update() {
        // Runs only in a non-lobby room that has two players and is still open. The first joiner
        // and the second joiner each animate their own copy.
        if (PhotonNetwork.inRoom && PhotonNetwork.room.PlayerCount == 2 && PhotonNetwork.room.IsOpen &&
            PhotonNetwork.room.Name != "lobby") {
            // IsVisible serves as a once-only latch: the first qualifying frame vibrates the phone
            // and hides the room, so later frames skip this step and JoinRandomRoom stops offering
            // the room.
            if (PhotonNetwork.room.IsVisible) {
                Handheld.Vibrate();
                PhotonNetwork.room.IsVisible = false;
            }

            if (!coinSound.enabled)
                coinSound.enabled = true;
            // Each counter is clamped at its end value. Children 2, 5 and 6 of matchInfoPanel are
            // the left, right and pot labels.
            if (leftMoney > 0) {
                leftMoney -= 40 * Time.deltaTime;
                matchInfoPanel.GetChild(2).GetComponent<Text>().text = "" + Mathf.RoundToInt(leftMoney);
            }
            else {
                leftMoney = 0;
                matchInfoPanel.GetChild(2).GetComponent<Text>().text = "0";
            }

            if (rightMoney > 0) {
                rightMoney -= 40 * Time.deltaTime;
                matchInfoPanel.GetChild(5).GetComponent<Text>().text = "" + Mathf.RoundToInt(rightMoney);
            }
            else {
                rightMoney = 0;
                matchInfoPanel.GetChild(5).GetComponent<Text>().text = "0";
            }

            if (totalMoney < 200) {
                totalMoney += 80 * Time.deltaTime;
                matchInfoPanel.GetChild(6).GetComponent<Text>().text = "" + Mathf.RoundToInt(totalMoney);
            }
            else {
                totalMoney = 200;
                matchInfoPanel.GetChild(6).GetComponent<Text>().text = "200";
            }

            // The entry fee is paid and the level loaded once, when the pot first reaches 200.
            if (totalMoney == 200 && !matchPaid) {
                matchPaid = true;
                PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") - Constants.MATCH_JOIN_COIN);
                PlayerPrefs.Save();
                if (coinSound.enabled)
                    coinSound.enabled = false;
                // Only the master client, the room creator in a random match, loads the level.
                // With automaticallySyncScene enabled in OnJoinedRoom, the other client follows.
                if (!PhotonNetwork.isNonMasterClientInRoom)
                    PhotonNetwork.LoadLevel("Match");
            }
        }
    }

    /// <summary>
    /// Exactly one panel stays active. An id outside the array, or a negative id, hides them all.
    /// </summary>
    private void OpenScreen(int id) {
        for (var i = 0; i < screens.Length; i++)
            if (i == id)
                screens[i].SetActive(true);
            else
                screens[i].SetActive(false);
    }

    /// <summary>
    /// Photon callback. FindMatchBtn, AcceptBtn and Accepted set statu and then call LeaveRoom;
    /// with autoJoinLobby on, the client returns here, and statu picks the next room.
    /// </summary>
    private void OnJoinedLobby() {
        Debug.Log("Joined lobby");
        if (statu == Statu.SearchingMatch)
            PhotonNetwork.JoinRandomRoom();
        else if (statu == Statu.WaitingFriend) {
            var op = new RoomOptions();
            op.IsVisible = false;
            op.IsOpen = true;
            PhotonNetwork.JoinOrCreateRoom(roomName, op, null);
        }
        else if (statu == Statu.None) {
            // The first lobby join after login stores the name and sets "logined", so the next
            // Start skips the login screen.
            if (PlayerPrefs.GetInt("logined") == 0) {
                PlayerPrefs.SetString("username", PhotonNetwork.player.NickName);
                PlayerPrefs.SetInt("logined", 1);
                PlayerPrefs.Save();
            }

            PhotonNetwork.automaticallySyncScene = false;
            var op = new RoomOptions();
            op.IsVisible = false;
            op.IsOpen = true;
            // "lobby" is a hidden room shared by menu players. InviteBtn finds friends through
            // PhotonNetwork.otherPlayers, which lists the other players in the current room, so
            // only players in this room can be invited.
            PhotonNetwork.JoinOrCreateRoom("lobby", op, null);
        }
    }

    /// <summary>
    /// Called when no open visible room exists. It creates a two-player room; the null name lets
    /// the server choose one, and IsVisible true lets the next searcher's JoinRandomRoom find it.
    /// </summary>
    private void OnPhotonRandomJoinFailed() {
        Debug.Log("No room. Creating a new one.");
        var roomOption = new RoomOptions();
        roomOption.IsOpen = true;
        roomOption.IsVisible = true;
        roomOption.MaxPlayers = 2;
        PhotonNetwork.CreateRoom(null, roomOption, null);
    }

    private void OnJoinedRoom() {
        Debug.Log("Joined room : " + PhotonNetwork.room.Name);
        PhotonNetwork.automaticallySyncScene = false;
        if (PhotonNetwork.room.Name != "lobby") {
            settingsObj.SetActive(false);
            profileObj.SetActive(false);
            shopObj.SetActive(false);
            videoObj.SetActive(false);
            PhotonNetwork.automaticallySyncScene = true;
            // The first player in is "left". The second is "right": it picks the ground with
            // Range(0, 4), so 0 to 3 because the int maximum is exclusive, and sends it to the
            // other player. OthersBuffered keeps the call stored in the room for the other player.
            if (PhotonNetwork.room.PlayerCount == 1) {
                PlayerPrefs.SetString("side", "left");
                PlayerPrefs.Save();
            }
            else {
                PlayerPrefs.SetString("side", "right");
                PlayerPrefs.Save();
                var rand = UnityEngine.Random.Range(0, 4);
                PlayerPrefs.SetInt("ground", rand);
                PlayerPrefs.Save();
                GetComponent<PhotonView>().RPC("OpponentInfo", PhotonTargets.OthersBuffered,
                    PhotonNetwork.player.NickName, PlayerPrefs.GetInt("flag"), rand);
            }
        }
        else {
            // menuShown is set once the menu has been shown, so later returns to "lobby" skip the
            // daily reward check.
            if (!menuShown) {
                // Written with Convert.ToString(DateTime.Now) and parsed with Convert.ToDateTime,
                // both using the current culture.
                var date = PlayerPrefs.GetString("PlayDate");
                if (date.Length > 0) {
                    var oldDate = Convert.ToDateTime(date);

                    // Days counts whole days only, so a gap of 23 hours gives 0 and opens the
                    // menu, while 25 hours gives 1 and opens the reward screen. On the reward
                    // path, menuShown stays false until RewardBtn sets it.
                    if (DateTime.Now.Subtract(oldDate).Days >= 1) {
                        OpenScreen(10);
                        screens[10].transform.GetChild(2).GetComponent<Text>().text =
                            "Press Reward button to get daily " + Constants.DAILY_EARN_COIN + " coin";
                    }
                    else {
                        OpenScreen(4);
                        settingsObj.SetActive(true);
                        profileObj.SetActive(true);
                        shopObj.SetActive(true);
                        videoObj.SetActive(true);
                        menuShown = true;
                    }
                }
                else {
                    // With no date stored, the current time becomes the base, so the first daily
                    // reward appears a full day later.
                    PlayerPrefs.SetString("PlayDate", Convert.ToString(DateTime.Now));
                    PlayerPrefs.Save();
                    OpenScreen(4);
                    settingsObj.SetActive(true);
                    profileObj.SetActive(true);
                    shopObj.SetActive(true);
                    videoObj.SetActive(true);
                    menuShown = true;
                }
            }

            statu = Statu.InLobby;
        }
    }

    [PunRPC]
    private void OpponentInfo(string userName, int flagID, int groundID) {
        // flagID comes from the other client, so it is range-checked before it indexes flags. The
        // local "flag" index is used without a check.
        if (flagID < 0 || flagID >= flags.Count)
            return;
        // The left player receives the right player's details first. It adopts that ground and
        // replies with its own details. The reply reaches the right player, who takes the else
        // branch and sends nothing back, so the exchange ends after one round. Both sides then
        // show the left player in children 0 to 2 and the right player in children 3 to 5.
        if (PlayerPrefs.GetString("side") == "left") {
            PlayerPrefs.SetInt("ground", groundID);
            PlayerPrefs.Save();
            GetComponent<PhotonView>().RPC("OpponentInfo", PhotonTargets.OthersBuffered, PhotonNetwork.player.NickName,
                PlayerPrefs.GetInt("flag"), groundID);
            // On the search screen, child 3 is shown and children 2 and 4 are hidden.
            screens[6].transform.GetChild(2).gameObject.SetActive(false);
            screens[6].transform.GetChild(3).gameObject.SetActive(true);
            screens[6].transform.GetChild(4).gameObject.SetActive(false);
            var leftFlag = flags[PlayerPrefs.GetInt("flag")];
            matchInfoPanel.GetChild(0).GetComponent<Image>().sprite = leftFlag;
            // The image is sized to the sprite's texture in pixels, so flags keep their own
            // proportions.
            matchInfoPanel.GetChild(0).GetComponent<RectTransform>().sizeDelta =
                new Vector2(leftFlag.texture.width, leftFlag.texture.height);
            matchInfoPanel.GetChild(1).GetComponent<Text>().text = PhotonNetwork.player.NickName;
            matchInfoPanel.GetChild(2).GetComponent<Text>().text = "100";
            var rightFlag = flags[flagID];
            matchInfoPanel.GetChild(3).GetComponent<Image>().sprite = rightFlag;
            matchInfoPanel.GetChild(3).GetComponent<RectTransform>().sizeDelta =
                new Vector2(rightFlag.texture.width, rightFlag.texture.height);
            matchInfoPanel.GetChild(4).GetComponent<Text>().text = userName;
            matchInfoPanel.GetChild(5).GetComponent<Text>().text = "100";
        }
        else {
            screens[6].transform.GetChild(2).gameObject.SetActive(false);
            screens[6].transform.GetChild(3).gameObject.SetActive(true);
            screens[6].transform.GetChild(4).gameObject.SetActive(false);
            var leftFlag = flags[flagID];
            matchInfoPanel.GetChild(0).GetComponent<Image>().sprite = leftFlag;
            matchInfoPanel.GetChild(0).GetComponent<RectTransform>().sizeDelta =
                new Vector2(leftFlag.texture.width, leftFlag.texture.height);
            matchInfoPanel.GetChild(1).GetComponent<Text>().text = userName;
            matchInfoPanel.GetChild(2).GetComponent<Text>().text = "100";
            var rightFlag = flags[PlayerPrefs.GetInt("flag")];
            matchInfoPanel.GetChild(3).GetComponent<Image>().sprite = rightFlag;
            matchInfoPanel.GetChild(3).GetComponent<RectTransform>().sizeDelta =
                new Vector2(rightFlag.texture.width, rightFlag.texture.height);
            matchInfoPanel.GetChild(4).GetComponent<Text>().text = PhotonNetwork.player.NickName;
            matchInfoPanel.GetChild(5).GetComponent<Text>().text = "100";
        }
    }

    private void OnLeftRoom() {
        Debug.Log("Left room");
        // Makes every exit from a room lead to a lobby join and then to OnJoinedLobby; the
        // room-switching flow depends on this.
        PhotonNetwork.autoJoinLobby = true;
    }

    public void PlayBtn() {
        OpenScreen(3);
    }

    public void ConnectBtn() {
        // Names shorter than 3 characters are ignored and nothing happens. The team name is saved
        // even if it is empty.
        if (getUsername.text.Length >= 3) {
            PhotonNetwork.player.NickName = getUsername.text;
            PlayerPrefs.SetString("username", getUsername.text);
            PlayerPrefs.SetString("team", getTeamName.text);
            PlayerPrefs.Save();

            if (!PhotonNetwork.inRoom) {
                // Outside the lobby, the client joins it; the resulting lobby join moves the
                // player into the "lobby" room, and OnJoinedRoom then shows the main menu.
                if (!PhotonNetwork.insideLobby) {
                    PhotonNetwork.JoinLobby();
                    OpenScreen(0);
                }
                else {
                    OpenScreen(4);
                }
            }
            else {
                OpenScreen(4);
            }
        }
    }

    public void ChangeFlagBtn() {
        OpenScreen(11);
    }

    /// <summary>
    /// id is the button's index into flags. It is stored without a range check, and ProfileBtn and
    /// OpponentInfo later index with it.
    /// </summary>
    public void SaveFlagBtn(int id) {
        PlayerPrefs.SetInt("flag", id);
        PlayerPrefs.Save();
        OpenScreen(4);
    }

    public void ExitBtn() {
        Application.Quit();
    }

    public void ProfileBtn() {
        OpenScreen(5);
        var flag = flags[PlayerPrefs.GetInt("flag")];
        screens[5].transform.GetChild(2).GetComponent<Image>().sprite = flag;
        screens[5].transform.GetChild(2).GetComponent<RectTransform>().sizeDelta =
            new Vector2(flag.texture.width, flag.texture.height);
        screens[5].transform.GetChild(3).GetComponent<Text>().text = "Username: " + PlayerPrefs.GetString("username");
        screens[5].transform.GetChild(4).GetComponent<Text>().text = "Team: " + PlayerPrefs.GetString("team");
        screens[5].transform.GetChild(5).GetComponent<Text>().text = "Coin: " + PlayerPrefs.GetInt("coin");
    }

    public void ChangeProfile() {
        OpenScreen(3);
    }

    public void ProfileCloseBtn() {
        OpenScreen(4);
    }

    public void SettingsBtn() {
        OpenScreen(1);
    }

    public void SettingsCloseBtn() {
        OpenScreen(4);
    }

    public void RewardAdBtn() {
        // If the video is not ready, this only starts a load, and the player must press again
        // after it finishes.
        if (rewardBasedVideo != null) {
            if (rewardBasedVideo.IsLoaded())
                rewardBasedVideo.Show();
            else
                RequestReward();
        }
        else {
            RequestReward();
        }
    }

    public void MusicToggleBtn() {
        // 0 means on, so music plays by default on first launch. 1 means muted.
        if (PlayerPrefs.GetInt("music") == 0) {
            PlayerPrefs.SetInt("music", 1);
            PlayerPrefs.Save();
        }
        else {
            PlayerPrefs.SetInt("music", 0);
            PlayerPrefs.Save();
        }

        CheckMusic();
    }

    private void CheckMusic() {
        if (PlayerPrefs.GetInt("music") == 0) {
            musicImg.sprite = toggleOn;
            // Mutes the AudioSource on this GameObject. Sound effects are controlled separately
            // through coinSound.
            GetComponent<AudioSource>().mute = false;
        }
        else {
            musicImg.sprite = toggleOff;
            GetComponent<AudioSource>().mute = true;
        }
    }

    public void SoundToggleBtn() {
        if (PlayerPrefs.GetInt("sound") == 0) {
            PlayerPrefs.SetInt("sound", 1);
            PlayerPrefs.Save();
        }
        else {
            PlayerPrefs.SetInt("sound", 0);
            PlayerPrefs.Save();
        }

        CheckSound();
    }

    private void CheckSound() {
        if (PlayerPrefs.GetInt("sound") == 0) {
            soundImg.sprite = toggleOn;
            coinSound.mute = false;
        }
        else {
            soundImg.sprite = toggleOff;
            coinSound.mute = true;
        }
    }

    public void FindMatchBtn() {
        // An interstitial is shown when one is loaded; otherwise loading starts and the search
        // goes ahead without an ad.
        if (interstitial != null) {
            if (interstitial.IsLoaded())
                interstitial.Show();
            else
                RequestInterstitial();
        }
        else {
            RequestInterstitial();
        }

        // statu must be set before LeaveRoom, so the lobby callback that follows calls
        // JoinRandomRoom.
        statu = Statu.SearchingMatch;
        OpenScreen(6);
        settingsObj.SetActive(false);
        profileObj.SetActive(false);
        shopObj.SetActive(false);
        videoObj.SetActive(false);
        PhotonNetwork.LeaveRoom();
    }

    public void FindMatchCloseBtn() {
        // statu goes back to None so the next lobby callback returns the player to "lobby". When
        // the client is not in a room, it joins "lobby" directly.
        statu = Statu.None;
        OpenScreen(4);
        settingsObj.SetActive(true);
        profileObj.SetActive(true);
        shopObj.SetActive(true);
        videoObj.SetActive(true);
        if (PhotonNetwork.inRoom) {
            PhotonNetwork.LeaveRoom();
        }
        else {
            var op = new RoomOptions();
            op.IsVisible = false;
            op.IsOpen = true;
            PhotonNetwork.JoinOrCreateRoom("lobby", op, null);
        }
    }

    public void InviteFriendBtn() {
        // Below MATCH_JOIN_COIN coins the button does nothing.
        if (PlayerPrefs.GetInt("coin") >= Constants.MATCH_JOIN_COIN) {
            if (interstitial != null) {
                if (interstitial.IsLoaded())
                    interstitial.Show();
                else
                    RequestInterstitial();
            }
            else {
                RequestInterstitial();
            }

            // Resets the invite panel: the input parts, children 2 to 4, are shown and the status
            // text, child 5, is hidden.
            OpenScreen(7);
            screens[7].transform.GetChild(2).gameObject.SetActive(true);
            screens[7].transform.GetChild(3).gameObject.SetActive(true);
            screens[7].transform.GetChild(4).gameObject.SetActive(true);
            screens[7].transform.GetChild(5).gameObject.SetActive(false);
        }
    }

    public void InviteFriendCloseBtn() {
        OpenScreen(4);
        settingsObj.SetActive(true);
        profileObj.SetActive(true);
        shopObj.SetActive(true);
        videoObj.SetActive(true);
    }

    public void InviteBtn() {
        var friendName = string.Empty;
        var found = false;
        // Looks for an exact nickname among players in the current room. Invited goes to all other
        // players with both names, and each receiver acts only if the second name matches its own
        // username. Button 6 stays disabled until Rejected enables it again.
        if (getFriendUsername.text.Length >= 3) {
            screens[7].transform.GetChild(2).gameObject.SetActive(false);
            screens[7].transform.GetChild(3).gameObject.SetActive(false);
            screens[7].transform.GetChild(4).gameObject.SetActive(false);
            screens[7].transform.GetChild(5).gameObject.SetActive(true);
            friendName = getFriendUsername.text;
            foreach (var player in PhotonNetwork.otherPlayers)
                if (player.NickName == friendName) {
                    found = true;
                    screens[7].transform.GetChild(5).GetComponent<Text>().text = "Waiting for " + friendName + " response";
                    screens[7].transform.GetChild(6).GetComponent<Button>().interactable = false;
                    GetComponent<PhotonView>().RPC("Invited", PhotonTargets.Others,
                        PlayerPrefs.GetString("username"), friendName);
                    break;
                }

            if (!found)
                screens[7].transform.GetChild(5).GetComponent<Text>().text = "User is not online or in a match";
        }

        // The field is cleared in every case, including a name that is too short.
        getFriendUsername.text = string.Empty;
    }

    [PunRPC]
    private void Invited(string opponentName, string myName) {
        // An invited player without enough coins rejects the invitation automatically, so the
        // inviter's button is enabled again.
        if (PlayerPrefs.GetString("username") == myName)
            if (PlayerPrefs.GetInt("coin") >= Constants.MATCH_JOIN_COIN) {
                opName = opponentName;
                OpenScreen(8);
                screens[8].transform.GetChild(2).GetComponent<Text>().text = opponentName + " invited you to the match";
            }
            else {
                GetComponent<PhotonView>().RPC("Rejected", PhotonTargets.Others,
                    PlayerPrefs.GetString("username"), opponentName);
            }
    }

    public void AcceptBtn() {
        statu = Statu.WaitingFriend;
        OpenScreen(6);
        screens[6].transform.GetChild(2).GetComponent<Text>().text = "Waiting friend...";
        // For example, inviter "a1" and invitee "b2" give "a1b2". Accepted sends this exact name,
        // so both clients end up in the same hidden room.
        roomName = opName + PlayerPrefs.GetString("username");
        settingsObj.SetActive(false);
        profileObj.SetActive(false);
        shopObj.SetActive(false);
        videoObj.SetActive(false);
        GetComponent<PhotonView>().RPC("Accepted", PhotonTargets.Others, roomName, opName);
        if (PhotonNetwork.inRoom) {
            PhotonNetwork.LeaveRoom();
        }
        else {
            var op = new RoomOptions();
            op.IsVisible = false;
            op.IsOpen = true;
            PhotonNetwork.JoinOrCreateRoom(roomName, op, null);
        }
    }

    /// <summary>
    /// The second name addresses the inviter, whose Rejected handler acts on it.
    /// </summary>
    public void RejectBtn() {
        OpenScreen(4);
        GetComponent<PhotonView>().RPC("Rejected", PhotonTargets.Others, PlayerPrefs.GetString("username"), opName);
    }

    [PunRPC]
    private void Accepted(string rName, string myName) {
        if (PlayerPrefs.GetString("username") == myName) {
            statu = Statu.WaitingFriend;
            roomName = rName;
            OpenScreen(6);
            settingsObj.SetActive(false);
            profileObj.SetActive(false);
            shopObj.SetActive(false);
            videoObj.SetActive(false);
            screens[6].transform.GetChild(2).GetComponent<Text>().text = "Waiting friend...";
            if (PhotonNetwork.inRoom) {
                PhotonNetwork.LeaveRoom();
            }
            else {
                var op = new RoomOptions();
                op.IsOpen = true;
                op.IsVisible = false;
                PhotonNetwork.JoinOrCreateRoom(roomName, op, null);
            }
        }
    }

    [PunRPC]
    private void Rejected(string opponentName, string myName) {
        // Shows the refusal on the invite panel and enables the invite button again.
        if (PlayerPrefs.GetString("username") == myName) {
            OpenScreen(7);
            screens[7].transform.GetChild(5).GetComponent<Text>().text = opponentName + " rejected to the match";
            screens[7].transform.GetChild(6).GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Shop items are children 2 to 4. Each has its description at child 1 and its price label at
    /// child 2, child 0.
    /// </summary>
    public void ShopBtn() {
        OpenScreen(9);
        screens[9].transform.GetChild(2).GetChild(1).GetComponent<Text>().text = Constants.PURCHASE_1_CREDIT_INFO;
        screens[9].transform.GetChild(3).GetChild(1).GetComponent<Text>().text = Constants.PURCHASE_2_CREDIT_INFO;
        screens[9].transform.GetChild(4).GetChild(1).GetComponent<Text>().text = Constants.PURCHASE_3_CREDIT_INFO;
        screens[9].transform.GetChild(2).GetChild(2).GetChild(0).GetComponent<Text>().text =
            Constants.PURCHASE_1_COIN_PRICE;
        screens[9].transform.GetChild(3).GetChild(2).GetChild(0).GetComponent<Text>().text =
            Constants.PURCHASE_2_COIN_PRICE;
        screens[9].transform.GetChild(4).GetChild(2).GetChild(0).GetComponent<Text>().text =
            Constants.PURCHASE_3_COIN_PRICE;
    }

    public void ShopCloseBtn() {
        OpenScreen(4);
    }

    public void RewardBtn() {
        // The reward time stamp is reset here, so the next reward is due a full day after this
        // press, not after the previous one.
        PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + Constants.DAILY_EARN_COIN);
        PlayerPrefs.SetString("PlayDate", Convert.ToString(DateTime.Now));
        PlayerPrefs.Save();
        OpenScreen(4);
        settingsObj.SetActive(true);
        profileObj.SetActive(true);
        shopObj.SetActive(true);
        videoObj.SetActive(true);
        menuShown = true;
        statu = Statu.InLobby;
    }

    public void FacebookBtn() {
        Application.OpenURL(Constants.FACEBOOK_URL);
    }

    public void RateBtn() {
        // Opens the store page built from this app's identifier.
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
    }
}
