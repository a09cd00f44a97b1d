/*
 * Drives the match ball. Its owner runs the physics and streams position, velocity and rotation
 * through Photon. Other clients apply the received position and velocity at once and ease toward
 * the received rotation. Update snaps a slow ball to rest and FixedUpdate caps each velocity axis.
 * On the master client, entering a goal trigger reports a goal to Match, which later calls MovePos
 * to return the ball to its spawn point.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
    public AudioClip ballClip;
    Rigidbody2D rb;
    PhotonView photonView;
    AudioSource aSource;
    Vector2 startPos;

    Vector2 correctPos;
    Vector2 correctVel;
    Quaternion correctRot;

    #region Unity Standards
    /// <summary>
    /// Components are cached here so they are ready before Start and the first Update run.
    /// </summary>
    private void OnEnable()
    {
        rb = GetComponent<Rigidbody2D>();
        photonView = GetComponent<PhotonView>();
        aSource = GetComponent<AudioSource>();
    }
    private void Start()
    {
        // A stored sound value of 1 means muted.
        if (PlayerPrefs.GetInt("sound") == 1)
        {
            aSource.mute = true;
        }
        // MovePos returns the ball to this spot after each goal.
        startPos = transform.position;

        correctPos = transform.position;
        correctRot = transform.rotation;
    }
    private void Update()
    {
        //Footballer nesneleri master tarafından senkronize ettirtiyoruz.
        if (!photonView.isMine)
        {
            //Eğer client kontrol etmiyosa verileri bekliyoruz.
            transform.rotation = Quaternion.Lerp(transform.rotation, correctRot, Time.deltaTime * 5);
        }
        else
        {
            // Snapping a slow ball to zero lets Match see it as stopped, since Match waits for
            // speeds of 0.15 or less.
            if (rb.velocity.magnitude <= 0.3f)
            {
                rb.velocity = Vector2.zero;
            }
        }
    }
    private void FixedUpdate()
    {
        // Each axis is clamped on its own, so a diagonal speed can reach about 49.5, which is 35
        // times the square root of 2.
        rb.velocity = new Vector2(Mathf.Clamp(rb.velocity.x, -35, 35), Mathf.Clamp(rb.velocity.y, -35, 35));
    }
    #endregion
    public void MovePos()
    {
        // Both the rigidbody and the transform are set, so the reset shows at once and not only
        // after the next physics step.
        rb.angularVelocity = 0f;
        rb.position = startPos;
        rb.velocity = Vector2.zero;
        transform.position = startPos;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        //Photonview senkronizasyonu.
        if (stream.isWriting)
        {
            //Masterclient yolluyor.
            stream.SendNext(rb.position);
            // The order of writes must match the order of reads below.
            stream.SendNext(rb.velocity);
            stream.SendNext(transform.rotation);
        }
        else
        {
            rb.position = (Vector2)stream.ReceiveNext();
            rb.velocity = (Vector2)stream.ReceiveNext();
            // Rotation is stored for Update to ease toward, not applied directly.
            correctRot = (Quaternion)stream.ReceiveNext();
        }
    }
    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.name.StartsWith("Team"))
        {
            aSource.PlayOneShot(ballClip);
        }
    }
    void OnTriggerEnter2D(Collider2D trig)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Goals only count in Ready or Wait, so a second trigger during the Goal state is
            // ignored.
            if (Match.instance.matchStatu == Match.MatchStatu.Ready ||
            Match.instance.matchStatu == Match.MatchStatu.Wait)
            {
                if (trig.name.Equals("FieldGoalLeft"))
                {
                    Match.instance.Goal("left");
                }
                else if (trig.name.Equals("FieldGoalRight"))
                {
                    Match.instance.Goal("right");
                }
            }
        }
    }
}
