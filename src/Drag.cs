/*
 * Lets the player drag a tree card with the mouse while ENManager.instance.Selection is off and
 * the PlayerPrefs int under HintSystem.instance.Key + 5 is non-zero. A press records the grab
 * offset and registers the card's NodeManager (Node tag) or GalleryManager (any other tag) as
 * ENManager's Selected or SelectedGallery, which stops CameraManager's touch panning. The drag
 * then follows the cursor, and the release clears that selection.
 */
using UnityEngine;

public class Drag : MonoBehaviour
{

    private Vector3 screenPoint;
    private Vector3 offset;
    public bool IsDrag;

    AudioClip clickSound;
    public string ClipName;

    AudioClip OutSound;
    public string OutName;
    // Use this for initialization
    void Start()
    {
        // Clips load from Resources under sound/ only when the name passes Task.IsTextValid;
        // otherwise the clip stays null and its sound is skipped.
        if (Task.IsTextValid(ClipName))
        {
            clickSound = Resources.Load("sound/" + ClipName) as AudioClip;
        }
        if (Task.IsTextValid(OutName))
        {
            OutSound = Resources.Load("sound/" + OutName) as AudioClip;
        }
    }

    void OnMouseDown()
    {
        if (ENManager.instance.Selection || PlayerPrefs.GetInt(HintSystem.instance.Key + 5, 0) == 0)
        {
            return;
        }
        if (clickSound)
        {
            NEN.instance.Play2DClipAtPoint(clickSound, 1);
        }

        // screenPoint keeps the card's depth so the cursor is projected onto the card's plane, and
        // offset keeps the grab point under the cursor instead of snapping the card's centre to
        // it.
        screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);

        offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
        if (transform.tag.Equals("Node"))
        {
            ENManager.instance.Selected = this.GetComponent<NodeManager>();
        }
        else
        {
            ENManager.instance.SelectedGallery = this.GetComponent<GalleryManager>();
        }
        // lastpos is set only here, so drag distance is measured from the press position.
        lastpos = transform.position;
    }
    /// <summary>
    /// Recomputes the grab offset and sets IsDrag without changing the selection.
    /// </summary>
    public void DragSum()
    {
        if (ENManager.instance.Selection || PlayerPrefs.GetInt(HintSystem.instance.Key + 5, 0) == 0)
        {
            return;
        }
        IsDrag = true;
        screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);

        offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));

    }
    private Vector3 lastpos;
    void OnMouseDrag()
    {
        if (ENManager.instance.Selection || PlayerPrefs.GetInt(HintSystem.instance.Key + 5, 0) == 0)
        {
            return;
        }
        IsDrag = true;
        Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
        Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
        transform.position = curPosition;
        if (transform.tag.Equals("Node"))
        {
            // Once the card is more than 1 unit from where it was pressed, its manager's done flag
            // is cleared.
            if (Vector3.Distance(transform.position, lastpos) > 1)
            {
                GetComponent<NodeManager>().done = false;
            }
        }
        else if (Vector3.Distance(transform.position, lastpos) > 1)
        {
            GetComponent<GalleryManager>().done = false;
        }
    }

    private void OnMouseUp()
    {
        // Only Selection is checked, so the release sound plays and the selection is cleared even
        // when the PlayerPrefs flag blocked the press.
        if (ENManager.instance.Selection)
        {
            return;
        }
        if (OutSound)
        {
            NEN.instance.Play2DClipAtPoint(OutSound, 1);
        }

        IsDrag = false;

        if (transform.tag.Equals("Node"))
        {
            ENManager.instance.Selected = null;

        }
        else
        {
            ENManager.instance.SelectedGallery = null;
        }
    }
}
