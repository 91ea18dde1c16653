/*
 * Drives one gallery picture in the scene: it places the object from its Gallery record, eases its
 * scale and image flip each frame, draws a Bezier line to its parent node and, during a connect
 * gesture, a drag line to the pointer. Releasing the mouse near another Node-tagged object appends
 * that node's Id to the Mentions JSON list. Saves go through UpdateGallery, which sends either an
 * insert or an update of only the fields that differ from the BackUp snapshot taken in Start. The
 * jobs callback applies the returned row, rebuilds the mention markers and refreshes BackUp so the
 * next comparison starts from the saved state.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using static Classes;
using static NWebService;

public class GalleryManager : MonoBehaviour
{
    public Gallery gallery;
    /// <summary>
    /// Filled in Start from child LineRenderers; index 0 draws the parent link and index 1 the drag
    /// line, so at least two are needed.
    /// </summary>
    private LineRenderer[] lines;
    public Transform lineSource;
    /// <summary>
    /// Marker objects used in step with gallery.Mentions by index; setMentions needs at least as
    /// many markers as JSON entries.
    /// </summary>
    public List<Mention> Mentions = new List<Mention>();
    private Picasso picasso = new Picasso();
    public bool ShowText;
    public Vector3 rot;
    /// <summary>
    /// Image rotation and object scale captured in Start, used as the resting values that Update
    /// eases back to.
    /// </summary>
    private Vector3 localrot, localsc;
    internal bool click;
    /// <summary>
    /// False while this gallery is the selected target; Update sets it back to true and hides the
    /// markers once another gallery is selected.
    /// </summary>
    public bool hidden = true;
    /// <summary>
    /// False between a local mention edit and the server's Update reply; while false the rotate and
    /// remove controls stay hidden and the done marker shows.
    /// </summary>
    public bool done = true;
    /// <summary>
    /// Non-empty while a connect gesture is active; set by connect and cleared after a mouse
    /// release, a duplicate or a saved reply.
    /// </summary>
    public string connectable;

    void Start()
    {
        lines = GetComponentsInChildren<LineRenderer>();

        
        // Snapshot of the record as loaded; getChanges compares against it to decide which columns
        // to write.
        BackUp.setIn(gallery.getJson());
        localrot = transform.Find("Image").eulerAngles;
        localsc = transform.localScale;
    }
    #region LineManagment
    internal void RemoveMention(Mention mention)
    {
        // Same permission test as isedit in Update: a saved gallery with no pending save,
        // currently selected, and the user either has Roll above zero or is the parent node.
        if(gallery.Id > 0 && done && ENManager.instance.galleryTarget == this && (ENManager.instance.MyNode.Roll > 0 ||  ENManager.instance.MyNode.Id == gallery.ParentId))
        {
            // Rebuilds the list without every entry whose text matches the node Id, so duplicates
            // all go: removing 5 from [5,7,5] leaves [7].
            JSONObject newMention = new JSONObject();
            for (int i = 0; i < gallery.Mentions.Count; i++)
            {
                if(!gallery.Mentions[i].ToString().Equals(mention.nodeManager.node.Id.ToString()))
                {
                    newMention.Add(gallery.Mentions[i]);
                }
            }
            gallery.Mentions = newMention;
            UpdateGallery();
        }
    }
    /// <summary>
    /// Samples the cubic Bezier at 80 points with t stepping by 1/79 from 0 to 1, so the first and
    /// last positions land on point0 and point3.
    /// </summary>
    private void DrawCubicBezierCurve(LineRenderer line, Vector3 point0, Vector3 point1, Vector3 point2, Vector3 point3)
    {
        line.positionCount = 80;
        float t = 0f;
        Vector3 B = new Vector3(0f, 0f, 0f);
        for (int i = 0; i < line.positionCount; i++)
        {
            B = (1f - t) * (1f - t) * (1f - t) * point0 + 3f * (1f - t) * (1f - t) * t * point1 + 3f * (1f - t) * t * t * point2 + t * t * t * point3;
            line.SetPosition(i, B);
            t += (1 / (float)(line.positionCount - 1));
        }
    }
    /// <summary>
    /// Hides every marker, then reactivates one per JSON entry in order and binds it to the
    /// preloaded node with that Id; if no node matches, the marker keeps whatever nodeManager it
    /// had.
    /// </summary>
    internal void setMentions()
    {
        foreach (var mention in Mentions)
        {
            mention.gameObject.SetActive(false);
        }
        for (int i = 0; i < gallery.Mentions.Count; i++)
        {
            // Entries are parsed as integers, so a non-numeric entry throws FormatException.
            int mentionID = int.Parse(gallery.Mentions[i].ToString());
            foreach (var node in ENManager.instance.preNodes)
            {
                if(node.Id == mentionID)
                {
                    Mentions[i].nodeManager = node.place;
                }
            }
            Mentions[i].gameObject.SetActive(true);
        }
    }
    #endregion
    #region Target
    /// <summary>
    /// Toggles ShowText, which Update reads to swing the image toward rot and reveal the
    /// description side.
    /// </summary>
    public void Rotate()
    {
        if (ShowText == true)
        {
            ShowText = false;
        }
        else
        {
            ShowText = true;
        }
    }
    public void OpenText()
    {
        // The editor is given this manager so its Submit can save through UpdateGallery.
        var textSubmit = Instantiate(ENManager.instance.galleryTextP,ENManager.instance.ui.transform);
        textSubmit.gameObject.SetActive(true);
        textSubmit.init(this);
    }
    void Update()
    {
        // Eases toward full scale when selected and 30% otherwise; lerping by deltaTime closes
        // roughly that fraction of the remaining gap each frame.
        transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(localsc.x * (ENManager.instance.galleryTarget == this ? 1 : 0.3f), localsc.y * (ENManager.instance.galleryTarget == this ? 1 : 0.3f), localsc.z * (ENManager.instance.galleryTarget == this ? 1 : 0.3f)), 1f * Time.deltaTime);
        // Keeps the collider width at six times the image width W.
        GetComponent<BoxCollider>().size = new Vector3(6 * gallery.W, GetComponent<BoxCollider>().size.y, GetComponent<BoxCollider>().size.z);
        if(hidden == false)
        {
            if (ENManager.instance.galleryTarget != this)
            {
                hidden = true;
                foreach (var item in Mentions)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        // Parent link runs from lineSource up one unit, across to the parent's x two units above
        // lineSource, then down to the parent, all at z 0.1.
        if (gallery.parent != null && gallery.parent.hidden == false)
        {
            Vector3[] points = new Vector3[4];
            points[0] = new Vector3(lineSource.position.x,lineSource.position.y, 0.1f);
            points[1] = new Vector3(lineSource.position.x, lineSource.position.y + 1, 0.1f);
            points[2] = new Vector3(gallery.parent.transform.position.x,lineSource.position.y + 2, 0.1f);
            points[3] = new Vector3(gallery.parent.transform.position.x, gallery.parent.transform.position.y, 0.1f);
            DrawCubicBezierCurve(lines[0], points[0], points[1], points[2], points[3]);
        }
        else
        {
            // Collapses the line to four points at the origin instead of disabling it.
            lines[0].positionCount = 4;
            lines[0].SetPositions(new Vector3[4]);
        }
        if (connectable.Length > 0)
        {
            // Pointer projected to world space and flattened to z 0 for the distance checks below.
            Vector3 pointer = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f));
            pointer = new Vector3(pointer.x, pointer.y, 0);
            if (Input.GetMouseButton(0))
            {
                Transform from = transform.Find("Logo/add");
                Vector3[] points = new Vector3[4];
                points[0] = new Vector3(from.position.x, from.position.y,0.1f);
                // Both control points sit at the vertical midpoint, giving an S-shaped curve from
                // the add button to the pointer.
                points[2] = new Vector3(pointer.x, (from.position.y + pointer.y) / 2,  0.1f);
                points[1] = new Vector3(from.position.x, (from.position.y + pointer.y) / 2, 0.1f);
                points[3] = new Vector3(pointer.x, pointer.y,  0.1f);
                DrawCubicBezierCurve(lines[1], points[0], points[1], points[2], points[3]);
            }
            else
            {
                lines[1].positionCount = 4;
                lines[1].SetPositions(new Vector3[4]);
            }

            // On release, picks the Node-tagged object nearest the pointer by squared distance,
            // excluding this object, and accepts it only within one world unit.
            if (Input.GetMouseButtonUp(0))
            {
                var array = GameObject.FindGameObjectsWithTag("Node");
                if (array.Length > 0)
                {
                    var distance = Mathf.Infinity;
                    var position = pointer;
                    GameObject closest = null;
                    foreach (GameObject candidate in array)
                    {
                        Vector3 diff = candidate.transform.position - position;
                        var curDistance = diff.sqrMagnitude;
                        if (curDistance < distance && candidate != this.gameObject)
                        {
                            closest = candidate;
                            distance = curDistance;
                        }
                    }
                    if (Vector3.Distance(closest.transform.position, position) < 1f)
                    {
                        var nodeManager = closest.GetComponentInChildren<NodeManager>();

                        // A node already in the list shows a toast and ends the gesture without
                        // saving.
                        for (int k = 0; k < gallery.Mentions.Count; k++)
                        {
                            if (gallery.Mentions[k].ToString().Equals(nodeManager.node.Id.ToString()))
                            {
                                NEN.instance.Toast("قبلا اضافه شده");
                                connectable = "";
                                return;
                            }
                        }
                        print(closest.name + " Connected! " + connectable + " from " + this.name);
                        gallery.X = transform.localPosition.x;
                        gallery.Y = transform.localPosition.y;
                        gallery.Mentions.Add(nodeManager.node.Id);
                        // Marks the edit as pending; jobs sets it back after the server reply.
                        done = false;
                        UpdateGallery();
                        SetTarget();
                    }
                    connectable = "";
                }
            }
        }

        // Position is mirrored into the record every frame, which is why getChanges always writes
        // Y.
        gallery.X = transform.localPosition.x;
        gallery.Y = transform.localPosition.y;
        // Users with Roll -1 who are not the parent never see a pending state.
        if(ENManager.instance.MyNode.Roll == -1 && ENManager.instance.MyNode.Id != gallery.ParentId)
        {
            done = true;
        }
        transform.Find("Logo/done").gameObject.SetActive(!done);
        bool isedit = gallery.Id > 0 && done && ENManager.instance.galleryTarget == this && (ENManager.instance.MyNode.Roll > 0 || ENManager.instance.MyNode.Id == gallery.ParentId);
        transform.Find("Logo/remove").gameObject.SetActive(gallery.Id > 0 && done && isedit);
        // The drag line shows only while connecting or when a parent exists, and only when this
        // gallery or its parent node is selected.
        lines[1].gameObject.SetActive((connectable.Length > 0 || gallery.ParentId > 0 ) && (ENManager.instance.target == gallery.parent || ENManager.instance.galleryTarget == this));
        lines[0].enabled = (gallery.ParentId > 0) && (ENManager.instance.target == gallery.parent || ENManager.instance.galleryTarget == this);
        transform.Find("Logo/rotate").gameObject.SetActive(ENManager.instance.galleryTarget == this && done);
        transform.Find("Logo/add").gameObject.SetActive(isedit);
        // Turns the image toward rot only when text is requested on the selected, saved gallery;
        // otherwise it returns to the angle captured in Start.
        if (ShowText == true && ENManager.instance.galleryTarget == this && done)
        {
            transform.Find("Image").eulerAngles = Vector3.Lerp(transform.Find("Image").eulerAngles ,rot, 3f * Time.deltaTime);
        }
        else
        {
            transform.Find("Image").eulerAngles = Vector3.Lerp(transform.Find("Image").eulerAngles, localrot, 3f * Time.deltaTime);
        }
        transform.Find("Image/text").gameObject.SetActive(transform.Find("Image").eulerAngles.y > 90f);
        // Past 90 degrees on y the back faces the camera, so the width drops to 1 to keep the
        // description text unstretched; the front side uses W.
        if (transform.Find("Image").eulerAngles.y > 90f)
        {
            transform.Find("Image").localScale = new Vector3(1f, transform.Find("Image").localScale.y, transform.Find("Image").localScale.z);
            transform.Find("Image/text/edit").gameObject.SetActive(isedit);
            transform.Find("Image/text/text").GetComponent<TextView>().newText = gallery.Description;
        }
        else
        {
            transform.Find("Image").localScale = new Vector3(gallery.W, transform.Find("Image").localScale.y, transform.Find("Image").localScale.z);
        }
        // The image is requested only while its renderer is visible and the URL text passes
        // IsTextValid.
        if (Task.IsObjectVisible(transform.Find("Image").GetComponent<MeshRenderer>()) && Task.IsTextValid(gallery.Image))
        {
            picasso.Load(this, transform.Find("Image").gameObject, gallery.Image);
        }
    }
    /// <summary>
    /// Marks the record inactive and drops it from preGallerys; a saved record is sent as an update
    /// with Active 0 and destroyed when jobs gets the reply, while an unsaved one (Id 0) is
    /// destroyed at once.
    /// </summary>
    public void Remove()
    {
        gallery.Active = 0;
        ENManager.instance.preGallerys.Remove(gallery);
        if (gallery.Id != 0)
        {
            UpdateGallery();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
    public void connect(string connectType)
    {
        connectable = connectType;
    }
    #endregion
    #region Helper
    void Open(bool v)
    {
        GetComponent<BoxCollider>().enabled = true;
        lines[0].enabled = true;
        lines[1].enabled = true;
        transform.Find("Logo").gameObject.SetActive(true);

    }
    /// <summary>
    /// An explicit parent wins; otherwise a saved gallery looks its parent up in preNodes by
    /// ParentId, and an unsaved one without a parent keeps whatever parent it had.
    /// </summary>
    internal void init(Gallery newGallery, NodeManager newParent)
    {
        gallery = newGallery;
        if (newParent)
        {
            gallery.parent = newParent;
        }
        else if (gallery.Id != 0)
        {
            foreach (var node in ENManager.instance.preNodes)
            {
                if (node.Id == gallery.ParentId)
                {
                    gallery.parent = node.place;
                }
            }
        }
        setValue();
    }
    private void setValue()
    {
        // Links the record back to this manager, places the object at the stored X and Y, and
        // activates it.
        gallery.place = this;
        transform.localPosition = new Vector3(gallery.X, gallery.Y, 0);
        gameObject.SetActive(true);
    }
    /// <summary>
    /// Reveals the parent chain if hidden, warns when an edit is unsaved, clears the node target,
    /// then makes this the gallery target and shows its markers.
    /// </summary>
    public void SetTarget()
    {
        if(gallery.parent && gallery.parent.hidden == true)
        {
            gallery.parent.OpenParents();
        }
        if (done == false)
        {
            Task.Toast("گالری را ذخیره کنید!");
        }
        if (ENManager.instance.target)
        {
            ENManager.instance.target.EmptyTarget();
        }
        ShowText = false;
        ENManager.instance.target = null;
        ENManager.instance.galleryTarget = this;
        hidden = false;
        CameraManager.instance.anim = true;
        setMentions();
    }
    public void OpenParents()
    {
        // Delegates to the parent's OpenParents; with no parent it does nothing.
        if (gallery.parent)
        {
            gallery.parent.OpenParents();
        }
    }
    #endregion
    #region web
    public void UpdateGallery()
    {
        // Only one request at a time: while the loading overlay is up the call is dropped; jobs
        // hides it again.
        if (NEN.instance.Loading.activeSelf)
        {
            return;
        }
        NEN.instance.Loading.gameObject.SetActive(true);
        Dictionary<string, object> lst = new Dictionary<string, object>();
        lst.Add("model", "GalleryTbl as A");
        if (gallery.Id == 0)
        {
            // Numbers use invariant culture so the decimal separator is always a dot, and a new
            // record starts with an empty mention list; the where clause ordered by Id desc with
            // Top 1 reads back the newest row of the tree.
            var query = "insert into GalleryTbl (X,Y,Image,TreeId,ParentId,Mention,W) values (" + gallery.X.ToString(CultureInfo.InvariantCulture) + "," + gallery.Y.ToString(CultureInfo.InvariantCulture) + ",N'" + SqlText(gallery.Image) + "'," +  NEN.instance.SelectedTree.Id + ","+ gallery.ParentId + "," + "N'[]'"  + "," + gallery.W.ToString(CultureInfo.InvariantCulture) + ")";
            lst.Add("where", " TreeId=" + NEN.instance.SelectedTree.Id + " order by Id desc ");
            lst.Add("update", query);
            ENManager.instance.SendPush(ENManager.instance.MyNode.Name + " " + ENManager.instance.MyNode.Family + " یک عکس به گالری را اضافه کرد ");
            print(query);
        }
        else
        {
            // Only changed columns are written, and the where clause reads the same row back.
            var query = "update GalleryTbl set " + getChanges() + " where Id=" + gallery.Id;
            lst.Add("update", query);
            lst.Add("where", " Id=" + gallery.Id);
            print(query);
        }
        lst.Add("select", " Top 1 *");

        StartCoroutine(NEN.instance.WS.UpdateItem(lst, jobs, false));
    }
    private static string SqlText(string value)
    {
        // Doubles single quotes so the text stays inside its N'...' literal; null becomes an empty
        // string.
        return value == null ? "" : value.Replace("'", "''");
    }
    /// <summary>
    /// Compares each field with BackUp and appends "column =value," for those that differ; Y is
    /// always appended last without a comma, so the SET list is never empty and never ends in a
    /// comma.
    /// </summary>
    string getChanges()
    {
        var changes = "";
        if(!BackUp.Mentions.ToString().Equals(gallery.Mentions.ToString()))
        {
            changes = changes + "Mention =N'" + gallery.Mentions.ToString() + "',";
            // Notifies only active markers bound to nodes whose UserId is above zero.
            foreach (var item in Mentions)
            {
                if (item.nodeManager && item.gameObject.activeSelf && item.nodeManager.node.UserId > 0)
                {
                    ENManager.instance.SendPush(item.nodeManager.node.Key,ENManager.instance.MyNode.Name + " " + ENManager.instance.MyNode.Family + " شما را  در عکسی نشان کرد ");
                }
            }
        }
        if (!BackUp.Description.Equals(gallery.Description))
        {
            changes = changes + "Description =N'" + SqlText(gallery.Description) + "',";
        }
        if (!BackUp.ParentId.Equals(gallery.ParentId))
        {
            changes = changes + "ParentId =" + gallery.ParentId + ",";
        }
        if (!BackUp.Active.Equals(gallery.Active))
        {
            changes = changes + "Active =" + gallery.Active + ",";
            if (gallery.Active == 0)
            {
                ENManager.instance.SendPush(ENManager.instance.MyNode.Name + " " + ENManager.instance.MyNode.Family + " عکسی از گالری حذف کرد ");
            }
        }
        if (!BackUp.Image.Equals(gallery.Image))
        {
            changes = changes + "Image =N'" + SqlText(gallery.Image) + "',";
        }
        if (!BackUp.X.Equals(gallery.X))
        {
            changes = changes + "X =" + gallery.X.ToString(CultureInfo.InvariantCulture) + ",";
        }
        if (!BackUp.W.Equals(gallery.W))
        {
            changes = changes + "W =" + gallery.W.ToString(CultureInfo.InvariantCulture) + ",";
        }
        changes = changes + "Y =" + gallery.Y.ToString(CultureInfo.InvariantCulture);
        print("save " + changes);
        return changes;
    }
    private void jobs(Result res)
    {
        // Connection errors are skipped entirely; all other results end by hiding the loading
        // overlay.
        if (res.result != Result.Error.ERROR_Connection)
        {
            switch (res.result)
            {
                case Result.Error.Succsess:
                    switch (res.id)
                    {
                        case Request.Select:
                            User user = new User((JSONObject)res.obj[0]);
                            OpenProfile(user);
                            break;
                        case Request.Update:
                            done = true;
                            // Applies the server row and repositions, then refreshes BackUp below
                            // so later comparisons start from the saved values.
                            gallery.setIn((JSONObject)res.obj[0]);
                            setValue();
                            // A record saved as inactive removes its object after hiding the
                            // overlay.
                            if(gallery.Active == 0)
                            {
                                NEN.instance.Loading.gameObject.SetActive(false);
                                Destroy(this.gameObject);
                            }
                            connectable = "";
                            setMentions();
                            BackUp.setIn(gallery.getJson());
                            break;
                    }
                    break;
                case Result.Error.ERROR_Result:
                    Task.Toast(res.message);
                    break;
            }
            NEN.instance.Loading.gameObject.SetActive(false);
            res = new Result();
        }
    }
    void OpenProfile(User user)
    {

    }
    public void OpenDetail()
    {

    }
    #endregion
    /// <summary>
    /// Snapshot of the last loaded or saved record, read by getChanges.
    /// </summary>
    internal Gallery BackUp = new Gallery();

}
