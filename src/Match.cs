/*
 * Runs a two-player, turn-based match: formation choice, spawning, the turn timer, goal scoring,
 * and the win or lose payout. The player whose turn it is holds the Photon master client. The
 * master counts down the timer, waits for all pieces and the ball to stop, then broadcasts
 * ChangePlayer and hands the master role to the opponent. Ball reports goals on the master, and
 * the ShowGoal RPC relays them so both clients update the score. GoalFinished resets the pieces
 * and decides the outcome. Ball and Footballer reach this class through the static instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Match : MonoBehaviour
{
    /// <summary>
    /// This is set by the first Match to wake; any later instance leaves it unchanged.
    /// </summary>
    public static Match instance;
    public MatchStatu matchStatu;

    public GameObject formationPanel;
    public GameObject winPanel;
    public GameObject losePanel;

    /// <summary>
    /// One of these arrays is picked at random per spawn, and each needs at least 5 sprites.
    /// </summary>
    public Sprite[] team1;
    public Sprite[] team2;
    public Sprite[] team3;
    public Sprite[] team4;
    public Sprite[] team5;
    public Sprite[] team6;
    public Sprite[] team7;
    public Sprite[] grounds;

    public SpriteRenderer ground;
    public Text myScoreText;
    public Text opponentScoreText;
    public Text myMoneyText;
    public Text matchMoneyText;

    public Transform formations;
    public Transform playerLeftPanel;
    public Transform playerRightPanel;
    public Image clockCircle;
    public Image clockLine;
    public Image goalImg;


    /// <summary>
    /// This is the turn length in seconds; timer counts down from it.
    /// </summary>
    public float playerTime;
    /// <summary>
    /// This holds whose turn it is: 0 for the left player and 1 for the right. It is compared
    /// against myID.
    /// </summary>
    public int whichPlayerID;
    public int myID;

    public int myGoal;
    public int opponentGoal;

    /// <summary>
    /// footballers holds every tagged piece from both players, and myFootballers holds only the
    /// pieces this client spawned.
    /// </summary>
    List<GameObject> footballers;
    List<GameObject> myFootballers;

    GameObject ball;

    float timer;
    /// <summary>
    /// On a win, tempMoney counts up toward myMoney while matchMoney counts down to zero, for the
    /// payout animation.
    /// </summary>
    float myMoney;
    float tempMoney;
    float matchMoney;
    string side;

    /// <summary>
    /// This stops Update from starting a second master handoff while one is running.
    /// </summary>
    bool switchingMasterclient;
    bool reduceMoney;

    int formationID;
    #region Unity Standards
    private void Awake()
    {
        if (instance != null)
        {
            return;
        }
        instance = this;
    }
    private void Start()
    {
        if (PlayerPrefs.GetInt("sound") == 1)
        {
            // All audio sources on this object are muted when sound is off.
            AudioSource[] aSources = GetComponents<AudioSource>();
            foreach (AudioSource a in aSources)
            {
                a.mute = true;
            }
        }
        // With this set, a scene load by the master also moves the other client.
        PhotonNetwork.automaticallySyncScene = true;
        side = PlayerPrefs.GetString("side");
        whichPlayerID = 0;
        ground.sprite = grounds[PlayerPrefs.GetInt("ground")];
        footballers = new List<GameObject>();
        myFootballers = new List<GameObject>();
        if (PhotonNetwork.isMasterClient)
        {
            // Only the master starts the countdown; the other client gets timer through
            // OnPhotonSerializeView.
            timer = playerTime;
        }

        myMoney = PlayerPrefs.GetInt("coin");
        // A negative stored balance is shown as positive.
        if (myMoney < 0)
        {
            myMoney = Mathf.Abs(myMoney);
        }
        Debug.Log(myMoney);
        tempMoney = myMoney;
        // The pot is twice the join fee, which is 100 coins.
        matchMoney = Constants.MATCH_JOIN_COIN * 2;
        if (side == "left")
        {
            myID = 0;
            playerLeftPanel.GetChild(0).GetComponent<Text>().text = PhotonNetwork.player.NickName;
        }
        else
        {
            myID = 1;
            playerRightPanel.GetChild(0).GetComponent<Text>().text = PhotonNetwork.player.NickName;
            // For the right player, formation panel children 2 to 7 are turned 180 degrees so they
            // match the mirrored field.
            for (int i = 2; i < 8; i++)
            {
                formationPanel.transform.GetChild(i).transform.rotation = Quaternion.Euler(Vector3.forward * 180f);
            }
        }
        // The match waits in Formation until SetFormation is called from the panel.
        matchStatu = MatchStatu.Formation;
    }

    #endregion

    #region RPC callback functions
    [PunRPC]
    void SendMyName(string name)
    {
        // The name comes from the opponent, so it goes into the opposite side's panel.
        if (side == "left")
        {
            playerRightPanel.GetChild(0).GetComponent<Text>().text = name;
        }
        else
        {
            playerLeftPanel.GetChild(0).GetComponent<Text>().text = name;
        }
    }
    #endregion
    void SpawnFootballers()
    {
        Sprite[] creatorSprite = null;
        // The integer Random.Range excludes its upper bound, giving 0 to 6, one for each team
        // array.
        int random = Random.Range(0, 7);
        if (random == 0)
        {
            creatorSprite = team1;
        }
        else if (random == 1)
        {
            creatorSprite = team2;
        }
        else if (random == 2)
        {
            creatorSprite = team3;
        }
        else if (random == 3)
        {
            creatorSprite = team4;
        }
        else if (random == 4)
        {
            creatorSprite = team5;
        }
        else if (random == 5)
        {
            creatorSprite = team6;
        }
        else if (random == 6)
        {
            creatorSprite = team7;
        }
        for (int i = 0; i < 5; i++)
        {
            GameObject sp = null;
            // The chosen formation's first 5 children give the spawn positions.
            Vector3 vec = formations.GetChild(formationID).GetChild(i).position;
            if (side == "left")
            {
                sp = PhotonNetwork.Instantiate("Team", vec, Quaternion.identity, 0);
            }
            else if (side == "right")
            {
                // Right-side pieces are mirrored in x and turned to face left.
                sp = PhotonNetwork.Instantiate("Team", new Vector3(-(vec.x), vec.y, vec.z), Quaternion.identity, 0);
                sp.transform.rotation = Quaternion.Euler(Vector3.forward * 180f);
            }
            myFootballers.Add(sp);
            sp.GetComponent<SpriteRenderer>().sprite = creatorSprite[i];
        }
    }

    void Update()
    {
        // The ball is found by its clone name because the master spawns it.
        if (ball == null)
        {
            ball = GameObject.Find("Ball(Clone)");
        }
        // The pieces are searched again until all 10 exist, 5 per player.
        if (footballers.Count < 10)
        {
            footballers = new List<GameObject>();
            GameObject[] findFootballers = GameObject.FindGameObjectsWithTag("Player");
            foreach (GameObject f in findFootballers)
            {
                footballers.Add(f);
            }
        }
        if (PhotonNetwork.isMasterClient)
        {
            if (matchStatu == MatchStatu.Ready)
            {
                //Take Hand
                if (timer > 0)
                {
                    timer -= Time.deltaTime;
                    RefreshClock();
                }
                else
                {
                    timer = 0;
                    // If the timer runs out with no throw, play moves to Wait, and the turn passes
                    // once everything is still.
                    matchStatu = MatchStatu.Wait;
                }
            }
            else if (matchStatu == MatchStatu.Wait)
            {
                //Wait Match
                for (int i = 0; i < footballers.Count; i++)
                {
                    // Any moving piece or moving ball ends this frame's check, and the check runs
                    // again next frame.
                    if (footballers[i].GetComponent<Rigidbody2D>().velocity.magnitude > 0.15f)
                    {
                        return;
                    }
                    if (ball.GetComponent<Rigidbody2D>().velocity.magnitude > 0.15f)
                    {
                        return;
                    }
                }
                //En son bütün objeler durduktan sonra eğerki oyun Match ise,
                // sıra değiştirmek için masterclienti değiştiriyoruz.

                if (PhotonNetwork.isMasterClient && !switchingMasterclient)
                {
                    switchingMasterclient = true;
                    StartCoroutine(ChangeMasterclient());
                }
            }
        }
        if (matchStatu == MatchStatu.Win)
        {
            if (reduceMoney)
            {
                // Both values change at 50 per second, so a pot of 100 takes about 2 seconds to
                // transfer.
                if (tempMoney < myMoney)
                {
                    tempMoney += (50 * Time.deltaTime);
                }
                else
                {
                    tempMoney = myMoney;
                }
                if (matchMoney > 0)
                {
                    matchMoney -= (50 * Time.deltaTime);
                }
                else
                {
                    matchMoney = 0;
                }
                if (matchMoney < 0)
                {
                    matchMoney = 0;
                }
                if (tempMoney < 0)
                {
                    tempMoney = Mathf.Abs(tempMoney);
                }
                myMoneyText.text = "" + Mathf.RoundToInt(tempMoney);
                matchMoneyText.text = "" + Mathf.RoundToInt(matchMoney);
                // Exact equality holds because both branches assign exact end values. The button
                // at child 7 is enabled only then.
                if (matchMoney == 0 && tempMoney == myMoney)
                {
                    reduceMoney = false;
                    myMoneyText.text = "" + Mathf.RoundToInt(myMoney);
                    matchMoneyText.text = "" + Mathf.RoundToInt(matchMoney);
                    winPanel.transform.GetChild(7).GetComponent<Button>().interactable = true;
                }
            }
        }

    }

    public void MenuBtn()
    {
        PhotonNetwork.LeaveRoom();
        SceneManager.LoadScene("Menu");
    }
    public void SetFormation(int id)
    {
        formationID = id;
        formationPanel.SetActive(false);
        // OthersBuffered also delivers the name to a client that joins later.
        GetComponent<PhotonView>().RPC("SendMyName", PhotonTargets.OthersBuffered, PhotonNetwork.player.NickName);
        SpawnFootballers();

        if (PhotonNetwork.isMasterClient)
        {
            // Only the master creates the ball, at the center of the field.
            ball = PhotonNetwork.InstantiateSceneObject("Ball", new Vector3(0, 0f, 0f), Quaternion.identity, 0, null);
        }
        ShowMyTeam(true);
        // Ready starts the master's countdown in Update.
        matchStatu = MatchStatu.Ready;
    }

    IEnumerator ChangeMasterclient()
    {
        // A 1-second pause comes before the turn passes, with whichPlayerID still holding the old
        // turn.
        yield return new WaitForSeconds(1f);
        ShowMyTeam(false);
        if (whichPlayerID == 0)
        {
            // The turn toggles between 0 and 1 on all clients, buffered for late joiners.
            GetComponent<PhotonView>().RPC("ChangePlayer", PhotonTargets.AllBuffered, 1);
        }
        else
        {
            GetComponent<PhotonView>().RPC("ChangePlayer", PhotonTargets.AllBuffered, 0);
        }
        // The master role goes to the first other player, the opponent in a two-player room.
        PhotonNetwork.SetMasterClient(PhotonNetwork.otherPlayers[0]);
    }
    void OnMasterClientSwitched()
    {
        switchingMasterclient = false;
    }

    /// <summary>
    /// Only the active player's pieces are toggled: their first child sprite is shown or hidden.
    /// </summary>
    void ShowMyTeam(bool enabled)
    {
        //Takım değiştirince takımı gizle
        if (whichPlayerID == myID)
        {
            for (int i = 0; i < myFootballers.Count; i++)
            {
                myFootballers[i].transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = enabled;
            }
        }
    }

    #region PhotonView Synchronization
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        //Photonview senkronizasyonu.
        if (stream.isWriting)
        {
            //Masterclient yolluyor.
            stream.SendNext(timer);
        }
        else
        {
            timer = (float)stream.ReceiveNext();
            RefreshClock();
        }
    }
    void RefreshClock()
    {
        // A timer of 7.5 out of 15 gives 0.5, a half-filled circle and a line at 180 degrees.
        float percent = timer / playerTime;
        clockCircle.fillAmount = percent;
        clockLine.transform.rotation = Quaternion.Euler(0f, 0f, percent * 360f);
    }
    #endregion

    #region Goal-Unit Standards
    [PunRPC]
    void ShowGoal(string getSide)
    {
        Goal(getSide);
    }
    public void Goal(string goalSide)
    {
        // The guard makes each goal count once, including the repeat call through ShowGoal.
        if (matchStatu != MatchStatu.Goal)
        {
            matchStatu = MatchStatu.Goal;
            if (PhotonNetwork.isMasterClient)
            {
                // Only the master relays the goal, so the other client gets it through the RPC.
                if (GetComponent<PhotonView>().isMine)
                {
                    GetComponent<PhotonView>().RPC("ShowGoal", PhotonTargets.OthersBuffered, goalSide);
                }
            }
            ShowMyTeam(false);
            goalImg.enabled = true;
            // goalSide names the goal the ball entered, so a ball in the left goal scores for the
            // right player. The turn goes to the player who conceded: 0 for a left goal and 1 for
            // a right goal.
            if (side == "left")
            {
                if (goalSide == "left")
                {
                    opponentGoal++;
                    whichPlayerID = 0;
                    playerLeftPanel.GetChild(1).GetComponent<Text>().text = "" + myGoal;
                    playerRightPanel.GetChild(1).GetComponent<Text>().text = "" + opponentGoal;
                }
                else
                {
                    myGoal++;
                    whichPlayerID = 1;
                    playerLeftPanel.GetChild(1).GetComponent<Text>().text = "" + myGoal;
                    playerRightPanel.GetChild(1).GetComponent<Text>().text = "" + opponentGoal;
                }
            }
            else
            {
                if (goalSide == "left")
                {
                    myGoal++;
                    whichPlayerID = 0;
                    playerLeftPanel.GetChild(1).GetComponent<Text>().text = "" + opponentGoal;
                    playerRightPanel.GetChild(1).GetComponent<Text>().text = "" + myGoal;
                }
                else
                {
                    opponentGoal++;
                    whichPlayerID = 1;
                    playerLeftPanel.GetChild(1).GetComponent<Text>().text = "" + opponentGoal;
                    playerRightPanel.GetChild(1).GetComponent<Text>().text = "" + myGoal;
                }
            }
            StartCoroutine(GoalFinished(goalSide));
        }
    }
    IEnumerator GoalFinished(string goalSide)
    {
        // After 1.5 seconds, each client resets only the pieces it owns.
        yield return new WaitForSeconds(1.5f);

        for (int i = 0; i < myFootballers.Count; i++)
        {
            myFootballers[i].GetComponent<Footballer>().MovePos();
        }
        goalImg.enabled = false;
        yield return new WaitForSeconds(.3f);

        // A win is checked before a loss, with the limit taken from Constants.
        if (myGoal >= Constants.MATCH_MAX_GOAL)
        {
            matchStatu = MatchStatu.Win;
            PhotonNetwork.automaticallySyncScene = false;
            formationPanel.SetActive(false);
            winPanel.SetActive(true);
            // The pot is added to the balance, and 100 coins are saved to prefs.
            myMoney += matchMoney;
            reduceMoney = true;
            PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + (Constants.MATCH_JOIN_COIN * 2));
            PlayerPrefs.Save();
        }
        else if (opponentGoal >= Constants.MATCH_MAX_GOAL)
        {
            matchStatu = MatchStatu.Lose;
            PhotonNetwork.automaticallySyncScene = false;
            losePanel.SetActive(true);
        }
        else
        {
            // Only the master resets the ball and sends ChangePlayer with the turn that Goal set.
            if (PhotonNetwork.isMasterClient)
            {
                if (!switchingMasterclient)
                {
                    ball.GetComponent<Ball>().MovePos();
                    if (side == "left")
                    {
                        // If the local player scored, the turn goes to the opponent, so the master
                        // role is handed over too.
                        if (goalSide == "right") //Ben left ben attımsam,  sıra ona değmeli.
                        {
                            switchingMasterclient = true;
                            GetComponent<PhotonView>().RPC("ChangePlayer", PhotonTargets.AllBuffered, whichPlayerID);
                            PhotonNetwork.SetMasterClient(PhotonNetwork.otherPlayers[0]);
                            // The flag is cleared straight away because the handoff here is not
                            // delayed.
                            switchingMasterclient = false;
                        }
                        else
                        {
                            GetComponent<PhotonView>().RPC("ChangePlayer", PhotonTargets.AllBuffered, whichPlayerID);
                        }
                    }
                    else
                    {
                        if (goalSide == "left") //Ben right ben attımsam,  sıra ona değmeli.
                        {
                            switchingMasterclient = true;
                            GetComponent<PhotonView>().RPC("ChangePlayer", PhotonTargets.AllBuffered, whichPlayerID);
                            PhotonNetwork.SetMasterClient(PhotonNetwork.otherPlayers[0]);
                            switchingMasterclient = false;
                        }
                        else
                        {
                            GetComponent<PhotonView>().RPC("ChangePlayer", PhotonTargets.AllBuffered, whichPlayerID);
                        }
                    }
                }
            }
        }
    }
    #endregion
    [PunRPC]
    void ChangePlayer(int id)
    {
        // Each new turn restarts the timer and returns to Ready on every client.
        whichPlayerID = id;
        timer = playerTime;
        matchStatu = MatchStatu.Ready;
        if (whichPlayerID == myID)
        {
            ShowMyTeam(true);
        }
    }

    public void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        // If the opponent disconnects before a result, this player wins with the full payout.
        if (matchStatu != MatchStatu.Win && matchStatu != MatchStatu.Lose)
        {
            matchStatu = MatchStatu.Win;
            PhotonNetwork.automaticallySyncScene = false;
            formationPanel.SetActive(false);
            winPanel.SetActive(true);
            myMoney += matchMoney;
            reduceMoney = true;
            PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + (Constants.MATCH_JOIN_COIN * 2));
            PlayerPrefs.Save();
        }

    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // The opponent is told first, and the message is flushed before leaving and
            // disconnecting.
            GetComponent<PhotonView>().RPC("UserLeft", PhotonTargets.OthersBuffered);
            PhotonNetwork.SendOutgoingCommands();
            PhotonNetwork.automaticallySyncScene = false;
            PhotonNetwork.LeaveRoom();
            PhotonNetwork.Disconnect();
        }
        else if (!PhotonNetwork.inRoom && matchStatu != MatchStatu.Win)
        {
            // On resume outside a room, and without a win, the match is lost.
            matchStatu = MatchStatu.Lose;
            PhotonNetwork.automaticallySyncScene = false;
            losePanel.SetActive(true);
        }
    }
    [PunRPC]
    void UserLeft()
    {
        // This follows the same path as a disconnect and ends the match only if no result exists
        // yet.
        if (matchStatu != MatchStatu.Win && matchStatu != MatchStatu.Lose)
        {
            matchStatu = MatchStatu.Win;
            PhotonNetwork.automaticallySyncScene = false;
            formationPanel.SetActive(false);
            winPanel.SetActive(true);
            myMoney += matchMoney;
            reduceMoney = true;
            PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + (Constants.MATCH_JOIN_COIN * 2));
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// The states run from Formation to Ready, where the active player may throw, then Wait for
    /// motion to stop, then Goal. Win and Lose end the match.
    /// </summary>
    public enum MatchStatu
    {
        Formation,
        Ready,
        Wait,
        Goal,
        Win,
        Lose
    }
}
