// The start: does the host's part for the run's phones. It reads commands, one a line, runs each phone's
// frames, and builds the Menu and Match scenes and the Team and Ball prefabs in code, with just what the
// scripts look up. Missing art is blank sprites.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    static readonly Dictionary<string, Phone> phones = new Dictionary<string, Phone>();
    static readonly Dictionary<Phone, Match> matches = new Dictionary<Phone, Match>();
    static readonly HashSet<Phone> paused = new HashSet<Phone>();

    public static void Main() => Run(Console.In, Console.Out);

    /// <summary>
    /// Clears every static table (phones, matches, paused phones, cloud rooms, the id counter) and
    /// reseeds Random with 1, so two runs over the same input print the same output. It then reads
    /// each line, drops everything after '#', skips blank lines, echoes the rest with "&gt; " and
    /// runs it. A failing command prints "error: " with its message, and the loop goes on to the
    /// next line.
    /// </summary>
    public static void Run(TextReader input, TextWriter output)
    {
        Phone.Out = output;
        phones.Clear();
        matches.Clear();
        paused.Clear();
        PhotonClient.Rooms.Clear();
        PhotonClient.LastId = 0;
        UnityEngine.Random.Source = new System.Random(1);
        SceneManager.Scenes["Menu"] = BuildMenu;
        SceneManager.Scenes["Match"] = BuildMatch;
        Resources.Prefabs["Team"] = BuildTeam;
        Resources.Prefabs["Ball"] = BuildBall;
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Split('#')[0].Trim();
            if (line.Length == 0)
                continue;
            output.WriteLine("> " + line);
            try
            {
                // The split gives at most four parts: phone, verb and two arguments. The last part
                // keeps its spaces, so "p1 drag 0 1.5 2" gives the arguments "0" and "1.5 2".
                Do(line.Split(' ', 4));
            }
            catch (Exception e)
            {
                // Exceptions thrown inside a method called through reflection arrive wrapped, so
                // the inner one carries the useful message.
                output.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
    }

    static void Do(string[] w)
    {
        if (w[0] == "wait")
        {
            // Seconds become whole frames of Phone.Step, for every phone that is not paused: "wait
            // 1" runs 1 / 0.02 = 50 frames and "wait 0.5" runs 25.
            Frames((int)Math.Round(float.Parse(w[1], CultureInfo.InvariantCulture) / Phone.Step));
            return;
        }
        if (!phones.TryGetValue(w[0], out var p))
        {
            // A new phone is created the first time its name appears, with Menu pending. One frame
            // runs at once, so the scene is built and every Start has run before the command looks
            // for objects.
            phones[w[0]] = p = new Phone(w[0], "Menu");
            In(p, p.Frame);
        }
        // A line holding only a phone name runs no command; it only creates the phone if it is
        // new.
        var verb = w.Length > 1 ? w[1] : "";
        In(p, () => Command(p, verb, w.Skip(2).ToArray()));
        // Input is read in Update, so key and drag need a frame after they are set. The key is
        // cleared at the end of that frame.
        if (verb == "key" || verb == "drag")
            Frames(1);
        if (verb == "drag")
        {
            // After one frame with a touch, the touch is lifted and one more frame runs, so the
            // drag is seen to end. Every unpaused phone advances in both frames.
            p.Touches = new Touch[0];
            Frames(1);
        }
    }

    static void Command(Phone p, string verb, string[] a)
    {
        switch (verb)
        {
            case "":
                break;
            case "click":
                // Takes the first active, enabled behaviour whose type has a public method with
                // this name. An optional second argument is passed as one int. If no behaviour
                // matches, First throws and the command prints an error.
                var handler = p.Behaviours.Select(b => (b, m: b.GetType().GetMethod(a[0]))).First(h => h.m != null);
                handler.m.Invoke(handler.b, a.Length > 1 ? new object[] { int.Parse(a[1]) } : null);
                break;
            case "type":
                // Finds the first public field with this name that holds an InputField. Behaviours
                // without the field give null, which OfType drops.
                var field = p.Behaviours.Select(b => b.GetType().GetField(a[0])?.GetValue(b)).OfType<InputField>().First();
                // The rest of the line after the field name becomes the text, spaces included.
                field.text = string.Join(" ", a.Skip(1));
                break;
            case "key":
                p.Key = Enum.Parse<KeyCode>(a[0]);
                break;
            case "drag":
                // The index counts only this phone's footballers whose view is mine, in object
                // order. OnMouseDown goes to that one, and the second argument "x y" sets the
                // mouse position.
                var mine = p.Behaviours.OfType<Footballer>().Where(f => f.GetComponent<PhotonView>().isMine).ElementAt(int.Parse(a[0]));
                mine.Send("OnMouseDown");
                var xy = a[1].Split(' ').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                p.MousePosition = new Vector3(xy[0], xy[1]);
                p.Touches = new Touch[1];
                break;
            case "trigger":
                // Only the first word of the second argument names the other object. Find also
                // matches the "(Clone)" names that spawned objects get.
                Find(p, a[0]).Send("OnTriggerEnter2D", Find(p, a[1].Split(' ')[0]).GetComponent<Collider2D>());
                break;
            case "collide":
                var (one, other) = (Find(p, a[0]), Find(p, a[1].Split(' ')[0]));
                // Each side of the collision is told, and each is given the other object.
                one.Send("OnCollisionEnter2D", new Collision2D { gameObject = other });
                other.Send("OnCollisionEnter2D", new Collision2D { gameObject = one });
                break;
            case "pause":
                p.Broadcast("OnApplicationPause", true);
                paused.Add(p);
                break;
            case "resume":
                paused.Remove(p);
                p.Broadcast("OnApplicationPause", false);
                break;
            case "show":
                // Starts at the root objects. Show walks down through the children.
                foreach (var o in p.Objects.Where(o => o.transform.parent == null))
                    Show(p, o, "");
                break;
            case "prefs":
                // Sorted by key so the output does not depend on the order the prefs were set in.
                foreach (var pref in p.Prefs.OrderBy(k => k.Key))
                    Phone.Out.WriteLine(p.Name + "| " + pref.Key + "=" + pref.Value);
                break;
            default:
                throw new ArgumentException("unknown command " + verb);
        }
    }

    /// <summary>Runs code as the phone: its scene, and its own Match.instance.</summary>
    static void In(Phone p, Action action)
    {
        // Match.instance is one static field shared by all phones. It is loaded from this phone's
        // slot before the action and stored back after, so a value set during the action belongs
        // to this phone.
        Phone.Current = p;
        Match.instance = matches.GetValueOrDefault(p);
        action();
        matches[p] = Match.instance;
    }

    static void Frames(int count)
    {
        // Runs one frame of each unpaused phone, count times. A count of 0 runs nothing.
        for (var i = 0; i < count; i++)
            foreach (var p in phones.Values.Where(p => !paused.Contains(p)).ToList())
                In(p, p.Frame);
    }

    /// <summary>
    /// Throws when no active object has the name, so a wrong name becomes an error line.
    /// </summary>
    static GameObject Find(Phone p, string name) =>
        p.Objects.First(o => o.activeInHierarchy && (o.name == name || o.name == name + "(Clone)"));

    /// <summary>Prints the object, if active, with what it shows, then its children; a bare child is left out.</summary>
    static void Show(Phone p, GameObject o, string parent)
    {
        if (!o.activeInHierarchy)
            return;
        var path = parent + o.name;
        var line = Describe(o, path);
        // A root is always printed. A child is printed only if Describe added something to its
        // path, so bare padding objects are hidden.
        if (parent == "" || line != path)
            Phone.Out.WriteLine(p.Name + "| " + line);
        // Children are still visited when their parent's line was skipped.
        for (var i = 0; i < o.transform.childCount; i++)
            Show(p, o.transform.GetChild(i).gameObject, path + "/");
    }

    static string Describe(GameObject o, string path)
    {
        // Each component adds its own part to the path; the transform, which comes first, adds
        // nothing.
        foreach (var c in o.GetComponents<Component>())
            path += c switch
            {
                Text t => " \"" + t.text + "\"",
                InputField f => " [" + f.text + "]",
                Image i => " image" + Name(i.sprite) + (i.enabled ? "" : " off") + (i.fillAmount < 1 ? $" fill {i.fillAmount:0.00}" : ""),
                SpriteRenderer r => " sprite" + Name(r.sprite) + (r.enabled ? "" : " off"),
                Button b => b.interactable ? " button" : " button disabled",
                AudioSource s => s.mute ? " muted" : "",
                Rigidbody2D rb => $" at ({rb.position.x:0.00}, {rb.position.y:0.00})",
                _ => ""
            };
        // Rotation is printed in whole degrees, from 0 to 360: 90 gives " turned 90".
        return o.transform.rotation.z == 0 ? path : path + $" turned {o.transform.rotation.z:0}";
    }

    static string Name(Sprite sprite) => sprite == null ? "" : " " + sprite.name;

    static T Add<T>(string name, Transform parent = null) where T : Component, new() =>
        new GameObject(name, parent).AddComponent<T>();

    /// <summary>
    /// Adds children named "0", "1" and so on until the parent has count children, so the next
    /// child added gets index count. On an empty parent, Pad(t, 2) makes "0" and "1", and the next
    /// Add lands at index 2.
    /// </summary>
    static Transform Pad(Transform parent, int count)
    {
        while (parent.childCount < count)
            new GameObject("" + parent.childCount, parent);
        return parent;
    }

    static Sprite Blank(string name) => new Sprite { name = name };

    /// <summary>
    /// Blanks("Ground", 4) gives Ground0 to Ground3.
    /// </summary>
    static Sprite[] Blanks(string name, int count) => Enumerable.Range(0, count).Select(i => Blank(name + i)).ToArray();

    static void BuildMenu()
    {
        // The fixed viewID 1 (Match uses 2) lets an RPC or a stream found by id reach the same
        // scene object on every phone.
        var view = Add<PhotonView>("Menu");
        view.viewID = 1;
        view.gameObject.AddComponent<AudioSource>();
        var menu = view.gameObject.AddComponent<Menu>();
        Add<ExitScript>("Exit");
        // Each screen gets two bare children first, so its named children start at index 2. s[1]
        // is Settings, s[3] SignIn, s[5] Profile, s[6] FindMatch, s[7] InviteFriend, s[8]
        // Invitation, s[9] Shop and s[10] DailyReward.
        var names = new[] { "Loading", "Settings", "Welcome", "SignIn", "MainMenu", "Profile", "FindMatch", "InviteFriend", "Invitation", "Shop", "DailyReward", "Flags" };
        menu.screens = names.Select(n => new GameObject(n)).ToArray();
        var s = menu.screens.Select(o => Pad(o.transform, 2)).ToArray();
        menu.settingsObj = new GameObject("SettingsBtn");
        menu.profileObj = new GameObject("ProfileBtn");
        menu.shopObj = new GameObject("ShopBtn");
        menu.videoObj = new GameObject("VideoBtn");
        foreach (var o in new[] { menu.settingsObj, menu.profileObj, menu.shopObj, menu.videoObj })
            o.SetActive(false);
        menu.coinSound = Add<AudioSource>("CoinSound");
        // A disabled source prints no "sound" line when PlayOneShot is called on it.
        menu.coinSound.enabled = false;
        menu.toggleOn = Blank("ToggleOn");
        menu.toggleOff = Blank("ToggleOff");
        menu.musicImg = Add<Image>("Music", s[1]);
        menu.soundImg = Add<Image>("Sound", s[1]);
        menu.getUsername = Add<InputField>("Username", s[3]);
        menu.getTeamName = Add<InputField>("TeamName", s[3]);
        Add<Image>("Flag", s[5]);
        Add<Text>("Username", s[5]);
        Add<Text>("Team", s[5]);
        Add<Text>("Coin", s[5]);
        Add<Text>("Status", s[6]).text = "Searching for a match...";
        menu.matchInfoPanel = new GameObject("MatchInfo", s[6]).transform;
        menu.matchInfoPanel.gameObject.SetActive(false);
        Add<Button>("CloseBtn", s[6]);
        // Names ending in Flag get an Image; the other slots get a Text.
        foreach (var slot in new[] { "LeftFlag", "LeftName", "LeftCoin", "RightFlag", "RightName", "RightCoin", "Pot" })
            if (slot.EndsWith("Flag"))
                Add<Image>(slot, menu.matchInfoPanel);
            else
                Add<Text>(slot, menu.matchInfoPanel);
        Add<Text>("Label", s[7]).text = "Your friend's username";
        menu.getFriendUsername = Add<InputField>("FriendUsername", s[7]);
        Add<Text>("Hint", s[7]).text = "The entry fee is " + Constants.MATCH_JOIN_COIN + " coin";
        Add<Text>("Status", s[7]);
        Add<Button>("InviteBtn", s[7]);
        Add<Text>("Message", s[8]);
        for (var i = 1; i <= 3; i++)
        {
            // Each packet has one bare child at index 0, then Credit at 1 and BuyBtn at 2, with
            // Price inside the button.
            var packet = Pad(new GameObject("Packet" + i, s[9]).transform, 1);
            Add<Text>("Credit", packet);
            Add<Text>("Price", Add<Button>("BuyBtn", packet).transform);
        }
        Add<Text>("Message", s[10]);
    }

    static void BuildMatch()
    {
        var view = Add<PhotonView>("Match");
        view.viewID = 2;
        view.gameObject.AddComponent<AudioSource>();
        var match = view.gameObject.AddComponent<Match>();
        match.playerTime = Constants.USER_TIME;
        // Seven teams of five sprites each, named Team1_0 to Team7_4.
        var teams = Enumerable.Range(1, 7).Select(t => Blanks("Team" + t + "_", 5)).ToArray();
        (match.team1, match.team2, match.team3, match.team4, match.team5, match.team6, match.team7) =
            (teams[0], teams[1], teams[2], teams[3], teams[4], teams[5], teams[6]);
        match.grounds = Blanks("Ground", 4);
        match.ground = Add<SpriteRenderer>("Ground");
        match.playerLeftPanel = new GameObject("LeftPlayer").transform;
        match.playerRightPanel = new GameObject("RightPlayer").transform;
        foreach (var panel in new[] { match.playerLeftPanel, match.playerRightPanel })
        {
            Add<Text>("Name", panel);
            Add<Text>("Score", panel).text = "0";
        }
        match.clockCircle = Add<Image>("ClockCircle");
        match.clockLine = Add<Image>("ClockLine");
        match.goalImg = Add<Image>("GoalImage");
        match.goalImg.enabled = false;
        match.formationPanel = new GameObject("FormationPanel");
        for (var i = 0; i < 6; i++)
            Add<Button>("Formation" + i, Pad(match.formationPanel.transform, 2 + i));
        match.formations = new GameObject("Formations").transform;
        for (var f = 0; f < 6; f++)
        {
            var formation = new GameObject("Formation" + f, match.formations).transform;
            for (var i = 0; i < 5; i++)
                new GameObject("Place" + i, formation).transform.position =
                    i == 0 ? new Vector3(-8, 0) : new Vector3(-6 + (i + f) % 3 * 2, (i % 2 * 2 - 1) * (1 + (i + f) % 3));
        }
        match.winPanel = new GameObject("WinPanel");
        // The win panel's children are pads 0 to 4, then MyMoney at 5, MatchMoney at 6 and a
        // MenuBtn at 7 that starts not interactable.
        match.myMoneyText = Add<Text>("MyMoney", Pad(match.winPanel.transform, 5));
        match.matchMoneyText = Add<Text>("MatchMoney", match.winPanel.transform);
        Add<Button>("MenuBtn", match.winPanel.transform).interactable = false;
        match.losePanel = new GameObject("LosePanel");
        Add<Button>("MenuBtn", match.losePanel.transform);
        match.winPanel.SetActive(false);
        match.losePanel.SetActive(false);
        // The goals sit at x = -9 and x = 9 on the centre line.
        Add<Collider2D>("FieldGoalLeft").transform.position = new Vector3(-9, 0);
        Add<Collider2D>("FieldGoalRight").transform.position = new Vector3(9, 0);
    }

    static GameObject BuildTeam()
    {
        // The Player tag lets FindGameObjectsWithTag("Player") find the spawned teams.
        var team = new GameObject("Team") { tag = "Player" };
        team.AddComponent<SpriteRenderer>().sprite = Blank("Footballer");
        team.AddComponent<Rigidbody2D>();
        team.AddComponent<PhotonView>();
        var parts = new[] { "Normal", "Selected", "Drag" }.Select(n => Add<SpriteRenderer>(n, team.transform)).ToArray();
        // The three state renderers start hidden.
        foreach (var part in parts)
            part.enabled = false;
        // The arrow sits one unit to the right of the team, so it turns along with the team.
        new GameObject("Arrow", team.transform).transform.localPosition = new Vector3(1, 0);
        var footballer = team.AddComponent<Footballer>();
        (footballer.normal, footballer.selected, footballer.drag) = (parts[0], parts[1], parts[2]);
        return team;
    }

    static GameObject BuildBall()
    {
        var ball = new GameObject("Ball");
        ball.AddComponent<SpriteRenderer>().sprite = Blank("Ball");
        ball.AddComponent<Rigidbody2D>();
        ball.AddComponent<PhotonView>();
        ball.AddComponent<AudioSource>();
        ball.AddComponent<Ball>().ballClip = new AudioClip { name = "BallHit" };
        return ball;
    }
}
