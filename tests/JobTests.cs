/*
 * Drives the game host end to end, one scripted session per test. Each test seeds prefs files for
 * players who are already signed in, then feeds text commands to Host.Run. The commands are a
 * player name with a verb such as click, type, show, prefs, drag or trigger, a bare name, or a
 * wait in seconds. Each command line yields one entry in the array Run returns, so assertions
 * index entries by command position. Prefs the host saves stay in the test's directory, so a
 * second Run in the same test starts from them.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each job driven through the start as a user would: commands in, printed screen and prefs out.</summary>
public class JobTests
{
    /// <summary>
    /// Both players queue for a match. After the 3-second wait the match has begun, with A on the
    /// left and B on the right (T1 checks side=left and side=right).
    /// </summary>
    const string ToMatch = "A click FindMatchBtn\nwait 1\nB click FindMatchBtn\nwait 3\n";
    /// <summary>
    /// Formed is seven commands long, which is why F is 7.
    /// </summary>
    const string Formed = ToMatch + "A click SetFormation 1\nB click SetFormation 2\nwait 0.1\n";
    /// <summary>
    /// After Run(Formed + rest), o[F + k] is the output of the k-th command of rest, counting from
    /// zero. For example, in G3 o[F + 2] is the first "A show" after the goal trigger and its wait.
    /// </summary>
    const int F = 7;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts in its own empty temp
    /// directory, where the host reads and writes &lt;name&gt;.prefs. The current directory is
    /// process-wide, hence the assembly attribute that turns off parallel runs.
    /// </summary>
    public JobTests()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        // M1 overrides this with French after the constructor has run.
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
    }

    /// <summary>Runs the session; returns what each command printed, one entry a command.</summary>
    static string[] Run(string session)
    {
        var output = new StringWriter();
        Host.Run(new StringReader(session), output);
        // Each entry starts with the echoed command after its "> " prompt. G3 even asserts an
        // entry that is only "B collide Ball Team\n". Skip(1) drops whatever was printed before
        // the first prompt.
        return output.ToString().Split("> ").Skip(1).ToArray();
    }

    /// <summary>
    /// Seeds a signed-in player with 500 coins, team &lt;name&gt;FC and today's PlayDate, so no
    /// daily reward is due. Extra prefs are appended after the defaults, and the tests rely on the
    /// later key winning: M2 adds yesterday's PlayDate to get the reward, and T2 adds coin=40.
    /// </summary>
    static void SignedIn(string name, params string[] prefs) =>
        File.WriteAllLines(name + ".prefs", new[] { "firstTime=1", "logined=1", "coin=500", "username=" + name, "team=" + name + "FC",
            "PlayDate=" + Convert.ToString(DateTime.Now) }.Concat(prefs));

    [Fact]
    public void M1_FirstLaunchSignsIn()
    {
        // Only this test runs under a French UI culture.
        CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
        // With the two-letter name "Al", Connect leaves the player on SignIn (o[5]); only "Alice"
        // reaches MainMenu. No prefs file exists beforehand, so coin=500 and flag=1 come from
        // sign-in itself.
        var o = Run("A show\nA click PlayBtn\nA type getUsername Al\nA type getTeamName Lions\nA click ConnectBtn\nA show\n" +
                    "A type getUsername Alice\nA click ConnectBtn\nwait 0.1\nA show\nA prefs\n");
        Assert.Contains("A| Welcome", o[0]);
        Assert.Contains("A| SignIn", o[5]);
        Assert.Contains("A| MainMenu", o[9]);
        foreach (var pref in new[] { "coin=500", "flag=1", "logined=1", "username=Alice", "team=Lions" })
            Assert.Contains("A| " + pref + "\n", o[10]);
    }

    [Fact]
    public void M2_ReturningPlayerGetsTheDailyReward()
    {
        // Yesterday's date makes 250 coins due, so 500 + 250 = 750 after RewardBtn, and PlayDate
        // is rewritten to today.
        SignedIn("A", "PlayDate=" + Convert.ToString(DateTime.Now.AddDays(-1)));
        var o = Run("A\nwait 0.1\nA show\nA click RewardBtn\nA show\nA prefs\n");
        Assert.Contains("A| DailyReward/Message \"Press Reward button to get daily 250 coin\"", o[2]);
        Assert.Contains("A| MainMenu", o[4]);
        Assert.Contains("A| coin=750", o[5]);
        // Only a short prefix of the formatted date-time is compared, so seconds ticking by
        // between the save and this check do not matter.
        Assert.Contains("A| PlayDate=" + Convert.ToString(DateTime.Now)[..10], o[5]);
        // A second run on the same day reads the just-saved PlayDate and goes straight to MainMenu
        // with no reward prompt.
        o = Run("A\nwait 0.1\nA show\n");
        Assert.Contains("A| MainMenu", o[2]);
    }

    [Fact]
    public void M3_ProfileAndFlag()
    {
        SignedIn("A");
        // No flag pref is seeded, so the profile shows English; after SaveFlagBtn 2 it shows
        // German and saves flag=2. ChangeProfile opens SignIn, while ProfileCloseBtn returns to
        // MainMenu.
        var o = Run("A\nwait 0.1\nA click ProfileBtn\nA show\nA click ChangeFlagBtn\nA click SaveFlagBtn 2\nA click ProfileBtn\nA show\n" +
                    "A click ChangeProfile\nA show\nA click ProfileCloseBtn\nA show\nA prefs\n");
        Assert.Contains("A| Profile/Flag image English\nA| Profile/Username \"Username: A\"\nA| Profile/Team \"Team: AFC\"\nA| Profile/Coin \"Coin: 500\"", o[3]);
        Assert.Contains("A| Profile/Flag image German", o[7]);
        Assert.Contains("A| SignIn", o[9]);
        Assert.Contains("A| MainMenu", o[11]);
        Assert.Contains("A| flag=2", o[12]);
    }

    [Fact]
    public void M4_SettingsMuteMusicAndSound()
    {
        SignedIn("A");
        var o = Run("A click SettingsBtn\nA show\nA click MusicToggleBtn\nA click SoundToggleBtn\nA show\nA prefs\nA click MusicToggleBtn\nA show\n");
        // The trailing "\n" keeps "Menu" from also matching "Menu muted". music=1 and sound=1 are
        // saved while muted, and a second MusicToggleBtn unmutes the music.
        Assert.Contains("A| Menu\n", o[1]);
        Assert.Contains("A| Menu muted\n", o[4]);
        Assert.Contains("A| CoinSound muted", o[4]);
        Assert.Contains("A| Settings/Music image ToggleOff\nA| Settings/Sound image ToggleOff", o[4]);
        Assert.Contains("A| music=1\n", o[5]);
        Assert.Contains("A| sound=1\n", o[5]);
        Assert.Contains("A| Menu\n", o[7]);
        Assert.Contains("A| Settings/Music image ToggleOn", o[7]);
    }

    [Fact]
    public void M5_ShopShowsThePackets()
    {
        SignedIn("A");
        var o = Run("A click ShopBtn\nA show\nA click ShopCloseBtn\nA show\n");
        Assert.Contains("A| Shop/Packet2/Credit \"5000 Credit\"\nA| Shop/Packet2/BuyBtn button\nA| Shop/Packet2/BuyBtn/Price \"1.99$\"", o[1]);
        Assert.Contains("A| MainMenu", o[3]);
    }

    [Fact]
    public void M6_EachVideoPays100()
    {
        SignedIn("A");
        // Each RewardAdBtn click adds 100 coins: 500 → 600 → 700, read from the prefs entry after
        // each click.
        var o = Run("A click RewardAdBtn\nA prefs\nA click RewardAdBtn\nA prefs\n");
        Assert.Contains("A: rewarded video ad", o[2]);
        Assert.Contains("A| coin=600", o[1]);
        Assert.Contains("A| coin=700", o[3]);
    }

    [Fact]
    public void M7_LinksAndExit()
    {
        SignedIn("A");
        var o = Run("A click FacebookBtn\nA click RateBtn\nA click ExitBtn\nA click quitGame\nA key Escape\n");
        Assert.Contains("A: open https://www.facebook.com", o[0]);
        Assert.Contains("A: open https://play.google.com/store/apps/details?id=", o[1]);
        // Entries 2 to 4 are ExitBtn, quitGame and the Escape key; each of them must quit.
        Assert.All(o.Skip(2), quit => Assert.Contains("A: quit", quit));
    }

    [Fact]
    public void T1_FindMatchPaysTheEntryFeeOnce()
    {
        SignedIn("A");
        SignedIn("B", "flag=3");
        // A's first search is cancelled before B joins. Even though A searched twice, A pays the
        // 50-coin fee only once: 500 → 450.
        var o = Run("A click FindMatchBtn\nwait 1\nA click FindMatchCloseBtn\nwait 0.1\nA show\n" +
                    "A click FindMatchBtn\nwait 1\nB click FindMatchBtn\nwait 1\nA show\nB show\nwait 2\nA show\nB show\nA prefs\nB prefs\n");
        Assert.Contains("A: interstitial ad", o[0]);
        Assert.Contains("A| MainMenu", o[4]);
        foreach (var shown in new[] { o[9], o[10] })
            Assert.Contains("FindMatch/MatchInfo/LeftFlag image English\n" + shown[..1] + "| FindMatch/MatchInfo/LeftName \"A\"", shown);
        // B's seeded flag=3 shows as Turkish on the right.
        Assert.Contains("A| FindMatch/MatchInfo/RightFlag image Turkish\nA| FindMatch/MatchInfo/RightName \"B\"", o[9]);
        Assert.Contains("A| Ground sprite Ground0", o[12]);
        Assert.Contains("B| Ground sprite Ground0", o[13]);
        Assert.Contains("A| coin=450", o[14]);
        Assert.Contains("A| side=left", o[14]);
        Assert.Contains("B| coin=450", o[15]);
        Assert.Contains("B| side=right", o[15]);
    }

    [Fact]
    public void T2_InviteAFriend()
    {
        SignedIn("Alice");
        SignedIn("Bob");
        var o = Run("Alice\nBob\nwait 0.1\nAlice click InviteFriendBtn\nAlice type getFriendUsername Bo\nAlice click InviteBtn\nAlice show\n" +
                    "Alice type getFriendUsername Zed\nAlice click InviteBtn\nAlice show\n" +
                    "Alice type getFriendUsername Bob\nAlice click InviteBtn\nwait 0.1\nAlice show\nBob show\n" +
                    "Bob click RejectBtn\nwait 0.1\nAlice show\nAlice type getFriendUsername Bob\nAlice click InviteBtn\nwait 0.1\n" +
                    "Bob click AcceptBtn\nwait 3\nAlice show\nBob show\n");
        // "Bo" is too short, so the field is shown empty with a hint. "Zed" has no session, so
        // Alice gets the not-online status (o[9]).
        Assert.Contains("Alice| InviteFriend/FriendUsername []\nAlice| InviteFriend/Hint", o[6]);
        Assert.Contains("Alice| InviteFriend/Status \"User is not online or in a match\"", o[9]);
        Assert.Contains("Alice| InviteFriend/Status \"Waiting for Bob response\"\nAlice| InviteFriend/InviteBtn button disabled", o[13]);
        Assert.Contains("Bob| Invitation/Message \"Alice invited you to the match\"", o[14]);
        // While Bob's answer is pending, InviteBtn stays disabled; after his reject it is enabled
        // again.
        Assert.Contains("Alice| InviteFriend/Status \"Bob rejected to the match\"\nAlice| InviteFriend/InviteBtn button\n", o[17]);
        // Once the second invite is accepted, the room is named inviter then invitee, and each
        // player sees Bob, the invitee, on the left.
        Assert.Contains("Joined room : AliceBob", o[22]);
        Assert.Contains("Alice| RightPlayer/Name \"Alice\"", o[23]);
        Assert.Contains("Bob| LeftPlayer/Name \"Bob\"", o[24]);
    }

    [Fact]
    public void T2_InvitesNeedTheEntryFee()
    {
        SignedIn("Alice");
        SignedIn("Bob", "coin=40");
        // Bob's coin=40 is below the 50-coin fee. He cannot open the invite panel, and Alice's
        // invite comes back as rejected without Bob ever seeing an invitation.
        var o = Run("Alice\nBob\nwait 0.1\nBob click InviteFriendBtn\nBob show\nAlice click InviteFriendBtn\nAlice type getFriendUsername Bob\n" +
                    "Alice click InviteBtn\nwait 0.1\nAlice show\nBob show\n");
        Assert.Contains("Bob| MainMenu", o[4]);
        Assert.Contains("Alice| InviteFriend/Status \"Bob rejected to the match\"", o[9]);
        Assert.Contains("Bob| MainMenu", o[10]);
    }

    [Fact]
    public void G1_FormationPutsTenFootballersAndTheBall()
    {
        SignedIn("A");
        SignedIn("B");
        var o = Run(Formed + "A show\nB show\n");
        // o[^2..] holds the last two entries, A's show and then B's.
        foreach (var shown in o[^2..])
        {
            Assert.Equal(10, shown.Split('\n').Count(l => l.Contains("| Team(Clone) sprite")));
            Assert.Single(shown.Split('\n'), l => l.Contains("| Ball(Clone)"));
            Assert.Contains("| LeftPlayer/Name \"A\"", shown);
            Assert.Contains("| RightPlayer/Name \"B\"", shown);
            Assert.DoesNotContain("FormationPanel", shown);
            Assert.DoesNotContain("LosePanel", shown);
        }
        Assert.Contains("A| Team(Clone) sprite Team1_0 at (-8.00, 0.00)\n", o[^2]);
        // B sees the field mirrored: his footballer sits at x = 8 and is turned 180, while in A's
        // view A's footballer sits at x = -8 and is not turned.
        Assert.Contains("B| Team(Clone) sprite Team4_0 at (8.00, 0.00) turned 180", o[^1]);
        // A separate run that stops before formations are picked shows B's formation panel turned
        // as well.
        Assert.Contains("B| FormationPanel/Formation0 button turned 180", Run(ToMatch + "B show\n")[^1]);
    }

    [Fact]
    public void G2_TurnsPassWhenAllHaveStoppedOrTheClockRunsOut()
    {
        SignedIn("A");
        SignedIn("B");
        // B drags out of turn, and his footballer 0 stays at (8, 0). After A's drag, A's Normal
        // marker stays on and B's clock shows 0.9. After wait 9 the pieces have stopped and the
        // turn is B's. B then does nothing, and after wait 16.1 his clock runs out and the turn
        // returns to A.
        var o = Run(Formed + "B drag 0 9 0\nA drag 1 -2.3 3\nwait 0.5\nA show\nB show\nA drag 0 -9 0\nwait 0.5\nB show\n" +
                    "wait 9\nA show\nB show\nwait 16.1\nB show\nA show\n");
        Assert.Contains("A| Team(Clone) sprite Team1_1 at (-2.00, 3.00)\nA| Team(Clone)/Normal sprite\n", o[F + 3]);
        Assert.Contains("B| Team(Clone) sprite Team4_0 at (8.00, 0.00) turned 180\nB| Team(Clone)/Normal sprite off", o[F + 4]);
        Assert.Contains("B| ClockCircle image fill 0.9", o[F + 4]);
        Assert.DoesNotContain("B| Team(Clone) sprite Footballer at (-8.00, 0.00)", o[F + 7]);
        Assert.Contains("A| Team(Clone) sprite Team1_1 at (-2.00, 3.00)\nA| Team(Clone)/Normal sprite off", o[F + 9]);
        Assert.Contains("B| Team(Clone) sprite Team4_0 at (8.00, 0.00) turned 180\nB| Team(Clone)/Normal sprite\n", o[F + 10]);
        Assert.Contains("A| ClockCircle image fill 0.", o[F + 9]);
        Assert.Contains("B| Team(Clone) sprite Team4_0 at (8.00, 0.00) turned 180\nB| Team(Clone)/Normal sprite off", o[F + 12]);
        Assert.Contains("A| Team(Clone) sprite Team1_1 at (-2.00, 3.00)\nA| Team(Clone)/Normal sprite\n", o[F + 13]);
    }

    [Fact]
    public void G3_ThreeGoalsWin()
    {
        SignedIn("A");
        SignedIn("B", "sound=1");
        // Each FieldGoalRight trigger raises A's left-side score, whichever player sends it, and
        // the third goal ends the match. A's winnings take 450 after the fee to 550. WinPanel's
        // MenuBtn starts disabled and is enabled by o[F + 12], 2 s later.
        var o = Run(Formed + "A trigger Ball FieldGoalRight\nwait 0.1\nA show\nB show\nwait 2\n" +
                    "B trigger Ball FieldGoalRight\nwait 2\nB trigger Ball FieldGoalRight\nwait 2\nA show\nB show\nwait 2\nA show\n" +
                    "A collide Ball Team\nB collide Ball Team\nA prefs\nA click MenuBtn\nwait 0.2\nB show\nB prefs\n");
        Assert.Contains("A| LeftPlayer/Score \"1\"", o[F + 2]);
        Assert.Contains("A| GoalImage image\n", o[F + 2]);
        Assert.Contains("B| LeftPlayer/Score \"1\"", o[F + 3]);
        Assert.Contains("A| WinPanel/MenuBtn button disabled", o[F + 9]);
        Assert.Contains("B| LosePanel", o[F + 10]);
        Assert.Contains("B| RightPlayer/Score \"0\"", o[F + 10]);
        Assert.Contains("A| WinPanel/MyMoney \"550\"\nA| WinPanel/MatchMoney \"0\"\nA| WinPanel/MenuBtn button\n", o[F + 12]);
        Assert.Contains("A: sound BallHit", o[F + 13]);
        // B seeded sound=1, so his collision prints nothing beyond the echoed command, while A's
        // collision plays BallHit.
        Assert.Equal("B collide Ball Team\n", o[F + 14]);
        Assert.Contains("A| coin=550", o[F + 15]);
        Assert.DoesNotContain("WinPanel", o[F + 18]);
        // B, the loser, stays at 450 after the fee.
        Assert.Contains("B| coin=450", o[F + 19]);
    }

    [Fact]
    public void G4_AnOpponentWhoLeavesLoses()
    {
        SignedIn("A");
        SignedIn("B");
        // B pauses for 3 s and counts as having left: A gets the win panel and 550 coins, and B
        // sees LosePanel on resuming with 450. A's later pause and resume, with no wait between
        // them, do not turn A's result into a loss.
        var o = Run(Formed + "B pause\nwait 3\nA show\nB resume\nwait 0.1\nB show\nA prefs\nB prefs\nA pause\nA resume\nA show\n");
        Assert.Contains("A| WinPanel/MyMoney \"550\"\nA| WinPanel/MatchMoney \"0\"\nA| WinPanel/MenuBtn button\n", o[F + 2]);
        Assert.Contains("B| LosePanel", o[F + 5]);
        Assert.Contains("A| coin=550", o[F + 6]);
        Assert.Contains("B| coin=450", o[F + 7]);
        Assert.DoesNotContain("LosePanel", o[F + 10]);
    }

    [Fact]
    public void G5_BackToTheMenuAndANewMatch()
    {
        SignedIn("A");
        SignedIn("B");
        // B leaving through MenuBtn joins the lobby room and gives A the win. B's ad then lifts
        // him from 450 to 550. The second Formed starts a new match, so later entries begin at 2F
        // + 9. B sees A's goal as the left score and pays the fee again: 550 → 500.
        var o = Run(Formed + "B click MenuBtn\nwait 0.2\nB show\nB click RewardAdBtn\nB prefs\nA show\nA click MenuBtn\nwait 0.2\nA show\n" +
                    Formed + "A trigger Ball FieldGoalRight\nwait 0.1\nB show\nB prefs\n");
        Assert.Contains("B: log Joined room : lobby", o[F + 1]);
        Assert.Contains("B| MainMenu", o[F + 2]);
        Assert.Contains("B| coin=550", o[F + 4]);
        Assert.Contains("A| WinPanel", o[F + 5]);
        Assert.Contains("A| MainMenu", o[F + 8]);
        Assert.Contains("B| LeftPlayer/Score \"1\"", o[2 * F + 11]);
        Assert.Contains("B| coin=500", o[2 * F + 12]);
    }
}
