/*
 * Turns a collider-backed object into a button driven by Unity's OnMouse callbacks. A press sets
 * click, and while it is held Update tints the sprite with onDownColor and shrinks the scale to
 * onDown; leaving the object with the button held cancels the press. Each release opens a 0.3
 * second window: a second release inside it calls OnDoubleClick, which fires onDubbleClick and
 * cancels the pending Done, otherwise Done runs after the window and fires onClicked. Both fire
 * only when enabled, while the press is live and if the object moved under 0.2 units since the
 * press.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class ClickListener : MonoBehaviour
{
    [HideInInspector] public Vector3 normal;
    [HideInInspector] public Vector3 onDown;
    [HideInInspector] public Color normalColor;
    public Color onDownColor = new Color32(220, 220, 220, 255);
    public AudioClip clickSound;

    public bool disable = false;
    public bool InNet = false;
    public bool mute = false;

    public anim Anim = new anim();
    public aligen align = new aligen();
    public Vector3 screenPosition;
    public Color disableColor = Color.gray;

    private bool over;
    private bool click;
    public bool DisableScale;

    [SerializeField]
    public UnityEvent onClicked = new UnityEvent(), onDubbleClick = new UnityEvent(), onMouseDown = new UnityEvent();
    private Vector3 downPos;
    private float timer;
    private float doubleClickStart;
    Repeat repeat = new Repeat();
    // Use this for initialization
    void Start()
    {
        if (!clickSound)
        {
            clickSound = Resources.Load("sound/cellClick") as AudioClip;
        }
        if (!DisableScale)
            normal = transform.localScale;
        // The pressed scale is 0.01 smaller on x and y only, so a normal of (1, 1, 1) gives (0.99,
        // 0.99, 1).
        onDown = new Vector3(normal.x - 0.01f, normal.y - 0.01f, normal.z);
        if (GetComponent<SpriteRenderer>())
        {
            normalColor = GetComponent<SpriteRenderer>().color;
        }
        if (!DisableScale)
        {
            Anim.scl = transform.localScale;
        }
    }
    /// <summary>
    /// Raises onMouseDown on every frame of a drag over this collider, not once per press.
    /// </summary>
    private void OnMouseDrag()
    {
        onMouseDown.Invoke();
    }
    // Update is called once per frame
    void Update()
    {
        if (align.isOn())
        {
            if (align.left)
            {
                // ScreenToWorldPoint of the screen origin is the bottom-left corner in world
                // space; each frame the object moves 5 × deltaTime of the way toward that corner
                // plus screenPosition.
                Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));

                transform.position = Vector3.Lerp(transform.position, new Vector3(point.x + screenPosition.x, point.y + screenPosition.y, point.z + screenPosition.z), 5 * Time.deltaTime);
            }
            else if (align.right)
            {
                Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));

                // Negating point.x mirrors the left edge about world x = 0, which matches the
                // right edge only while the camera is centred at x = 0; screenPosition.x is then
                // measured leftwards.
                transform.position = Vector3.Lerp(transform.position, new Vector3(-1 * screenPosition.x - point.x, point.y + screenPosition.y, point.z + screenPosition.z), 5 * Time.deltaTime);
            }
        }
        // Releasing the mouse anywhere clears over, even away from this object.
        if (Input.GetMouseButtonUp(0))
        {
            over = false;
        }
        if (!disable)
        {
            if (click)
            {
                if (GetComponent<SpriteRenderer>())
                {
                    GetComponent<SpriteRenderer>().color = onDownColor;
                }
                if (!DisableScale)
                {
                    transform.localScale = onDown;
                }
                // timer, reset on each press, grows by 0.05 each time repeat.start(0.05f) returns
                // true while the press is held.
                if (repeat.start(0.05f))
                {
                    timer += 0.05f;
                }

            }
            else
            {
                if (GetComponent<SpriteRenderer>())
                {
                    GetComponent<SpriteRenderer>().color = normalColor;
                }
                if (Anim.Enable)
                {
                    if (!DisableScale)
                    {
                        // PingPong adds the same 0-to-Value swing to every axis; with Speed 1 and
                        // Value 0.1 the scale rises from scl to scl + 0.1 and back every 0.2
                        // seconds, shifted in phase by Delay.
                        transform.localScale = new Vector3(Anim.scl.x + Mathf.PingPong((Time.time + Anim.Delay) * Anim.Speed, Anim.Value), Anim.scl.y + Mathf.PingPong((Time.time + Anim.Delay) * Anim.Speed, Anim.Value), Anim.scl.z + Mathf.PingPong((Time.time + Anim.Delay) * Anim.Speed, Anim.Value));
                       

                    }
                }
                else
                {
                    // Without pulsing, sprites return to Anim.scl and other objects to normal;
                    // both hold the Start scale unless changed later.
                    if (GetComponent<SpriteRenderer>())
                    {
                        if (!DisableScale)
                        {
                            transform.localScale = Anim.scl;
                        }
                    }
                    else
                    {
                        if (!DisableScale)
                        {
                            transform.localScale = normal;
                        }
                    }
                }
            }
        }

        // Runs after the block above, so a disabled sprite shows disableColor on every frame.
        if (disable)
        {
            if (GetComponent<SpriteRenderer>())
            {
                GetComponent<SpriteRenderer>().color = disableColor;
            }
        }
    }
    private void OnMouseOver()
    {
        if (!disable)
        {
            if (click)
            {
                over = true;
            }
        }
    }
    private void OnMouseExit()
    {
        if (!disable)
        {
            // Leaving the object with the button still down drops the press, so the later release
            // fires neither click event.
            if (Input.GetMouseButton(0))
            {
                if (click)
                {
                    print("draged");
                    over = false;
                    click = false;
                    if (!DisableScale)
                    {
                        transform.localScale = normal;
                    }
                }
            }
        }
    }
    private void OnMouseDown()
    {
        // timer is reset even on a disabled button, but click is only set when enabled.
        timer = 0;
        if (!disable)
        {
            downPos = transform.position;
            click = true;
        }
    }
    private void OnMouseUp()
    {
        // Runs whether or not the button is disabled, since the handlers check disable.
        // doubleClickStart starts at 0, so a release in the first 0.3 seconds of play counts as a
        // second release; setting it to -1 after a double click makes the next release open a new
        // window. Example: releases at 1.00 and 1.20 seconds give a double click and cancel the
        // Done due at 1.30.
        if (Time.time - doubleClickStart < 0.3f)
        {
            OnDoubleClick();
            this.doubleClickStart = -1.0f;
        }
        else
        {
            this.doubleClickStart = Time.time;
            Invoke("Done", 0.3f);
        }

    }
    private void OnDoubleClick()
    {
        if (!disable)
        {
            over = false;
            if (!DisableScale)
                transform.localScale = normal;
            if (click)
            {
                // A button that moved 0.2 world units or more since the press, for example by
                // being dragged, fires nothing.
                if (Vector3.Distance(transform.position, downPos) < 0.2f)
                {
                    click = false;

                    // Any exception from the sound call is swallowed, so the event below still
                    // fires.
                    try
                    {
                        if (!mute)
                        {
                            NEN.instance.Play2DClipAtPoint(clickSound, 1);
                        }
                    }
                    catch
                    {

                    }

                    onDubbleClick.Invoke();
                    // Stops the Done scheduled by the first release, so the double click is not
                    // also reported as a single click.
                    CancelInvoke("Done");
                }
            }
        }
    }


    /// <summary>
    /// Scheduled by OnMouseUp 0.3 seconds after a lone release; being public it can also be called
    /// directly, with the same disable, click and distance checks.
    /// </summary>
    public void Done()
    {
        if (!disable)
        {
            over = false;
            if (!DisableScale)
                transform.localScale = normal;
            if (click)
            {
                if (Vector3.Distance(transform.position, downPos) < 0.2f)
                {
                    click = false;
                    try
                    {
                        if (!mute)
                        {
                            NEN.instance.Play2DClipAtPoint(clickSound, 1);
                        }
                    }
                    catch
                    {
                    }
                    onClicked.Invoke();
                }
            }
        }
    }

    [System.Serializable]
    public class anim
    {
        public bool Enable;
        public float Speed;
        public float Value;
        public float Delay;
        [HideInInspector] public Vector3 scl;
    }

    [System.Serializable]
    public class aligen
    {
        public bool top;
        public bool bottom;
        public bool right;
        public bool left;

        /// <summary>
        /// True when any of the four edge flags is set, though Update only moves the object for
        /// left and right.
        /// </summary>
        public bool isOn()
        {
            return top || bottom || right || left;
        }
    }
}
