/*
 * Controls one player piece. When its owner selects it on their turn, Update follows the pointer
 * and touches to set its aim through rotation and its power through the scale of the drag arrow.
 * The piece is thrown once no touches remain. The owner streams physics and sprite state through
 * Photon, and other clients apply the values, easing rotation and arrow scale. Match reads the
 * piece's rigidbody speed to detect the end of a turn, and calls MovePos after goals.
 */
using UnityEngine;

public class Footballer : MonoBehaviour
{
    public SpriteRenderer normal;
    public SpriteRenderer selected;
    public SpriteRenderer drag;
    /// <summary>
    /// Copied from Input.touchCount on each aiming frame; a value of 0 triggers the throw.
    /// </summary>
    public int touchCount;

    Rigidbody2D rb;
    PhotonView photonView;
    Vector2 startPos;

    Vector2 forward;
    Vector2 mousePos;

    Vector2 correctPos;
    Vector2 correctVel;
    Vector2 correctDragScale;
    Quaternion correctRot;

    float degree;
    float sin;
    float cos;
    float angle;
    /// <summary>
    /// This is the absolute z angle written to the transform on every aiming frame.
    /// </summary>
    float zRotate = 0;
    float extraZRotate = 0;

    float mouseDistance;

    bool setThrow;
    bool secondTouch;

    Touch[] touches;
    Transform arrowPos;

    #region Unity Standards
    private void OnEnable()
    {
        rb = GetComponent<Rigidbody2D>();
        photonView = GetComponent<PhotonView>();
    }
    private void Start()
    {
        // Idle pieces start with high drag. A throw lowers it to 0.8 and any collision raises it
        // to 1.6.
        rb.drag = 4;
        startPos = transform.position;
        touchCount = 0;

        correctPos = transform.position;
        correctRot = transform.rotation;
        correctDragScale = drag.transform.localScale;
        // The fourth child's local position gives the throw direction in ThrowPlayer.
        arrowPos = transform.GetChild(3);
    }
    private void Update()
    {
        //Footballer nesneleri master tarafından senkronize ettirtiyoruz.
        if (!photonView.isMine)
        {
            //Eğer client kontrol etmiyosa verileri bekliyoruz.
            transform.rotation = Quaternion.Lerp(transform.rotation, correctRot, Time.deltaTime * 5);
            drag.transform.localScale = Vector2.Lerp(drag.transform.localScale, correctDragScale, Time.deltaTime * 5);
        }
        else
        {
            // A slow piece is stopped and its spin cleared, which lets Match's stop check pass.
            if (rb.velocity.magnitude <= 0.3f)
            {
                rb.velocity = Vector2.zero;
                rb.angularVelocity = 0f;
            }
            if (setThrow)
            {
                mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                mouseDistance = Vector2.Distance(transform.position, mousePos);
                // The pull distance is kept between 0.4 and 2 and sets both the arrow scale and
                // the throw power.
                mouseDistance = Mathf.Clamp(mouseDistance, 0.4f, 2);
                CalculateForward();
                CalculateTouchCount();
                // One finger aims and sets power, two fingers only rotate, and no fingers releases
                // the throw.
                if (touchCount == 1)
                {
                    CalculatePower();
                    CalculateRotation();
                }
                else if (touchCount == 2)
                {
                    CalculateRotation();
                }
                else if (touchCount == 0)
                {
                    ThrowPlayer();
                }
                // Only z rotation is applied, which keeps the piece flat in 2D.
                transform.eulerAngles = new Vector3(0f, 0f, zRotate);
            }
        }
    }

    private void FixedUpdate()
    {
        // The cap is lower than the ball's cap of 35 per axis.
        rb.velocity = new Vector2(Mathf.Clamp(rb.velocity.x, -25, 25), Mathf.Clamp(rb.velocity.y, -25, 25));
    }
    #endregion

    private void CalculateForward()
    {
        // The angle is shifted by 90 degrees. For example, z of 90 gives 0 radians, sin 0 and cos
        // 1, so forward is (0, 1).
        degree = (transform.eulerAngles.z - 90) * Mathf.Deg2Rad;
        sin = Mathf.Sin(degree);
        cos = Mathf.Cos(degree);
        forward = new Vector2(-sin, cos);
    }
    private void CalculateTouchCount()
    {
        touchCount = Input.touchCount;
        touches = Input.touches;
    }
    private void CalculateRotation()
    {
        // The branches depend only on touchCount, so each touch is applied in turn.
        for (int i = 0; i < touches.Length; i++)
        {
            if (touchCount == 1)
            {
                if (!secondTouch)
                {
                    // The piece faces away from the pointer, so the player aims by pulling back. A
                    // pointer directly to the right gives an angle of 0 and a zRotate of -180.
                    angle = Mathf.Atan2(mousePos.y - transform.position.y, mousePos.x - transform.position.x) * Mathf.Rad2Deg;
                    zRotate = angle - 180;
                }
                else
                {
                    // After a second finger has been used, one finger turns the piece by its
                    // summed x and y movement. The factor 60 times Deg2Rad is about 1.05, so a
                    // 10-pixel drag adds about 10.5 degrees.
                    float add = touches[i].deltaPosition.x + touches[i].deltaPosition.y;
                    zRotate += add * 60 * Mathf.Deg2Rad;
                }
            }
            else if (touchCount == 2)
            {
                if (!secondTouch)
                {
                    // This stays set until ThrowPlayer clears it.
                    secondTouch = true;
                }
                // The vertical movement of each of the two touches is added.
                zRotate += touches[i].deltaPosition.y * 60 * Mathf.Deg2Rad;
            }
        }
    }
    private void CalculatePower()
    {
        // The arrow is scaled evenly, from 0.4 up to 2.
        drag.transform.localScale = new Vector2(mouseDistance, mouseDistance);
    }
    void OnMouseDown()
    {
        // Selection needs three things: it is this client's turn, the client owns the piece, and
        // the match is Ready.
        if (Match.instance.whichPlayerID == Match.instance.myID && photonView.isMine && Match.instance.matchStatu == Match.MatchStatu.Ready)
        {
            normal.enabled = false;
            selected.enabled = true;
            drag.enabled = true;
            setThrow = true;
        }
    }

    void ThrowPlayer()
    {
        setThrow = false;
        secondTouch = false;
        normal.enabled = false;
        selected.enabled = false;
        drag.transform.localScale = Vector2.one;
        drag.enabled = false;
        touchCount = 0;
        // A pull shorter than 0.6 cancels the throw and restores the normal sprite. A real throw
        // leaves the normal and selected sprites both hidden.
        if (mouseDistance >= 0.6f)
        {
            // Wait stops the turn timer, and Match then waits for everything to come to rest.
            Match.instance.matchStatu = Match.MatchStatu.Wait;
            rb.drag = .8f;
            // A full pull of 2 gives a power of 3000. The arrow offset is not normalized, so its
            // length also scales the force.
            float power = mouseDistance * 1500f;
            rb.AddForce(transform.TransformDirection(arrowPos.localPosition) * power);
        }
        else
        {
            normal.enabled = true;
        }
    }
    public void MovePos()
    {
        rb.angularVelocity = 0f;
        rb.position = startPos;
        rb.velocity = Vector2.zero;
        transform.position = startPos;
    }

    void OnCollisionEnter2D(Collision2D col2d)
    {
        // Any collision slows the thrown piece faster than its 0.8 flight drag.
        rb.drag = 1.6f;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        //Photonview senkronizasyonu.
        if (stream.isWriting)
        {
            //Masterclient yolluyor.
            stream.SendNext(rb.position);
            // The read order below must match this write order exactly.
            stream.SendNext(rb.velocity);
            stream.SendNext(rb.drag);
            stream.SendNext(transform.rotation);

            stream.SendNext(normal.enabled);
            stream.SendNext(drag.enabled);
            // localScale is a Vector3, so it is cast to Vector2 to match the reader's cast.
            stream.SendNext((Vector2)drag.transform.localScale);
            stream.SendNext(selected.enabled);
        }
        else
        {
            rb.position = (Vector2)stream.ReceiveNext();
            rb.velocity = (Vector2)stream.ReceiveNext();
            rb.drag = (float)stream.ReceiveNext();
            correctRot = (Quaternion)stream.ReceiveNext();

            normal.enabled = (bool)stream.ReceiveNext();
            drag.enabled = (bool)stream.ReceiveNext();
            // The arrow scale is stored here and eased toward in Update.
            correctDragScale = (Vector2)stream.ReceiveNext();
            selected.enabled = (bool)stream.ReceiveNext();
        }
    }
}
