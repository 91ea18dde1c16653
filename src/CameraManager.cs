using UnityEngine;

/// <summary>
/// Moves the orthographic camera toward the selected entry and pans or pinch-zooms it from touch
/// input; runs only while no card is selected or being dragged.
/// </summary>
public class CameraManager : MonoBehaviour
{
    public float speed;
    public bool anim;
    public GameObject Block;

    private Vector3 dragOrigin;
    public float panSpeed;
    public float perspectiveZoomSpeed = 0.5f;        // The rate of change of the field of view in perspective mode.
    public float orthoZoomSpeed = 0.5f;        // The rate of change of the orthographic size in orthographic mode.
    

    public bool Allow = true;

    private Vector2?[] oldTouchPositions = {
        null,
        null
    };
    private Vector2 oldTouchVector;
    private float oldTouchDistance;

    private Vector2 lastPoint;

    public bool inDrag;

    internal static CameraManager instance;
    private void Awake()
    {
        instance = this;
    }
    void Update()
    {
        // A frame flagged as dragging is skipped once and the flag cleared, so the camera does not
        // pan during the same frame that set it.
        if (inDrag)
        {
            inDrag = false;
            return;
        }
        Block.gameObject.SetActive(!Allow);
        // While any object tagged "Editor" exists, following and panning are both skipped.
        if (GameObject.FindGameObjectWithTag("Editor"))
            return;
        Camera camera = GetComponent<Camera>();
        if (ENManager.instance.target)
        {
            // Only entries with an empty connectable are followed; with any connectable, pan()
            // also returns early, so the camera stays put.
            if (ENManager.instance.target.connectable.Length == 0)
            {
                if (anim)
                {
                    transform.position = Vector3.Lerp(transform.position, new Vector3(ENManager.instance.target.transform.position.x, ENManager.instance.target.transform.position.y, transform.position.z), speed * Time.deltaTime);
                    // Zooms in toward size 3 for a person but never zooms out; a size already
                    // below 3 is left as is.
                    if (camera.orthographicSize > 3)
                    {
                        camera.orthographicSize = Mathf.Lerp(camera.orthographicSize, 3, speed * Time.deltaTime);
                    }
                }
            }
        }
        else if (ENManager.instance.galleryTarget)
        {
            if (ENManager.instance.galleryTarget.connectable.Length == 0)
            {
                if (anim)
                {
                    transform.position = Vector3.Lerp(transform.position, new Vector3(ENManager.instance.galleryTarget.transform.position.x, ENManager.instance.galleryTarget.transform.position.y, transform.position.z), speed * Time.deltaTime);
                    // Photo entries settle at size 5, wider than the person size of 3.
                    if (camera.orthographicSize > 5)
                    {
                        camera.orthographicSize = Mathf.Lerp(camera.orthographicSize, 5, speed * Time.deltaTime);
                    }
                }
            }
        }
        pan();
    }
    void pan()
    {
        // Touch panning is suppressed while input is blocked, a card is selected, or a followed
        // target has a connectable.
        if (!Allow || ENManager.instance.Selected || ENManager.instance.SelectedGallery ||
            (ENManager.instance.target && ENManager.instance.target.connectable.Length > 0) ||
            (ENManager.instance.galleryTarget && ENManager.instance.galleryTarget.connectable.Length > 0))
        {
            return;
        }
        if (Input.touchCount == 0)
        {
            oldTouchPositions[0] = null;
            oldTouchPositions[1] = null;
        }
        else if (Input.touchCount == 1)
        {

            // A new one-finger gesture, or a drop from two fingers to one, only records the
            // position, so the first frame never jumps by the distance since the last touch.
            if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
            {
                oldTouchPositions = new Vector2?[] { Input.GetTouch(0).position, null };
                return;
            }
            Vector2 newTouchPosition = Input.GetTouch(0).position;
            // Converts pixels to world units: visible height is 2 * orthographicSize, so with size
            // 5 on a 1000 px screen a 100 px swipe moves 1 unit, opposite to the finger.
            transform.position += transform.TransformDirection((Vector3)(oldTouchPositions[0] - newTouchPosition) * GetComponent<Camera>().orthographicSize / GetComponent<Camera>().pixelHeight * 2f);
            oldTouchPositions[0] = newTouchPosition;
        }
        else if (Input.touchCount == 2)
        {
            // If the old touch positions are null (first frame of two touches), set them to the current positions
            if (oldTouchPositions[1] == null)
            {
                oldTouchPositions = new Vector2?[] { Input.GetTouch(0).position, Input.GetTouch(1).position };
                oldTouchVector = (Vector2)(oldTouchPositions[0] - oldTouchPositions[1]);
                oldTouchDistance = oldTouchVector.magnitude;
                return;
            }

            Vector2 screen = new Vector2(GetComponent<Camera>().pixelWidth, GetComponent<Camera>().pixelHeight);

            Vector2[] newTouchPositions = {
                Input.GetTouch(0).position,
                Input.GetTouch(1).position
            };
            Vector2 newTouchVector = newTouchPositions[0] - newTouchPositions[1];
            float newTouchDistance = newTouchVector.magnitude;

            // Shifts the camera by the old midpoint's offset from screen centre before zooming.
            // The shift after the zoom undoes this with the new midpoint, so the point under the
            // fingers stays put.
            transform.position += transform.TransformDirection((Vector2)((oldTouchPositions[0] + oldTouchPositions[1] - screen) * GetComponent<Camera>().orthographicSize / screen.y));
            // The size is clamped to roughly 3..13 by snapping back when outside that range. The
            // snap values lie just inside the range so the next pinch can scale again.
            if (GetComponent<Camera>().orthographicSize >= 3)
            {
                if (GetComponent<Camera>().orthographicSize < 13)
                {
                    // The ratio of old to new distance means spreading the fingers apart (new >
                    // old) shrinks the size and zooms in.
                    GetComponent<Camera>().orthographicSize *= oldTouchDistance / newTouchDistance;
                }
                else
                {
                    GetComponent<Camera>().orthographicSize = 12.009f;
                }
            }
            else
            {
                GetComponent<Camera>().orthographicSize = 3.001f;
            }
            transform.position -= transform.TransformDirection((newTouchPositions[0] + newTouchPositions[1] - screen) * GetComponent<Camera>().orthographicSize / screen.y);

            oldTouchPositions[0] = newTouchPositions[0];
            oldTouchPositions[1] = newTouchPositions[1];
            oldTouchVector = newTouchVector;
            oldTouchDistance = newTouchDistance;
        }
    }

    /// <summary>
    /// Called from UI to block or allow panning. The Block object is shown whenever Allow is false.
    /// </summary>
    public void cancelcrop(bool allow)
    {
        Allow = allow;
    }
}
