/*
 * Drives one node of a tree on screen. Each frame it draws curves to the node's parent and
 * partner, handles drag-to-connect gestures, and sets its logo buttons and portrait from the
 * node's data and the current target. Edits from gestures and buttons (cut, cut wedding, roll
 * change, remove, add, sort) change the Classes.Node model and end in UpdateNode. UpdateNode
 * builds either an insert or an update of only the changed columns against NodeTbl and sends it
 * through NEN.instance.WS. jobs receives the reply, reloads the node from the returned row and
 * refreshes BackUp. init builds whole subtrees recursively from ENManager.instance.preNodes, and
 * Open, Close, JustOpen and OpenParents show or hide branches.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NodeManager : MonoBehaviour {
    /// <summary>
    /// The model shown by this component; setValue points node.place back at this component, so
    /// model and component reference each other.
    /// </summary>
    public Classes.Node node;
    /// <summary>
    /// Filled in Start from the child LineRenderers. Index 0 draws the parent link and the
    /// parent-drag preview; index 1 draws the partner link and the wedding-drag preview. At least
    /// two child renderers are required.
    /// </summary>
    LineRenderer[] lines;
    /// <summary>
    /// Ring tints indexed in Update: 0 to 2 by Roll for a linked user, 3 when there is no user, 4
    /// when there is no image. At least five entries are needed.
    /// </summary>
    public List<Color> colors;
    public Animator beat;
    /// <summary>
    /// Set by Close(false) and cleared by Open. Update reads the first child's flag to decide
    /// whether to show the Logo/childs marker.
    /// </summary>
    public bool hidden;
    public Picasso picasso=new Picasso();
    internal bool click;
    /// <summary>
    /// False means the node has local changes not yet saved. Logo/done shows while it is false, and
    /// most owner buttons stay hidden. A successful Update reply sets it back to true.
    /// </summary>
    public bool done=true;
    /// <summary>
    /// Empty when no drag is in progress; otherwise "wedding" for a partner link or another value
    /// for a parent link. It is cleared on mouse release or after a save.
    /// </summary>
    public string connectable;
    public GameObject hint;
    /// <summary>
    /// Snapshot of the node as last loaded or saved, copied through getJson/setIn. getChanges
    /// compares against it to decide which columns to write.
    /// </summary>
    internal Classes.Node BackUp=new Classes.Node();
    /// <summary>
    /// Set by getChanges when Phone changes from a value that fails IsTextValid. jobs reads it and
    /// resets it after the next successful update.
    /// </summary>
    bool SendInvaitNotif;

    /// <summary>
    /// Caches the line renderers and inherits Family from the parent unless the node is the main
    /// one. It then snapshots into BackUp, so the inherited Family does not count as a change in
    /// getChanges.
    /// </summary>
    void Start() {
        lines = GetComponentsInChildren<LineRenderer>();
        if (node.isMain != 1)
        {
            node.Family = node.parent ? node.parent.node.Family : node.Family;
        }
        BackUp.setIn(node.getJson());
    }
    /// <summary>
    /// Samples the cubic Bezier formula at 80 evenly spaced t values with a step of 1/79, so the
    /// first sample is point0 and the last lands on point3. For example, t = 0.5 gives (point0 +
    /// 3·point1 + 3·point2 + point3) / 8.
    /// </summary>
    void DrawCubicBezierCurve(LineRenderer line, Vector3 point0, Vector3 point1, Vector3 point2, Vector3 point3)
    {
        // This overwrites positionCount on every call, so a line that was collapsed to 4 or 0
        // points elsewhere is expanded again here.
        line.positionCount = 80;
        float t = 0f;
        Vector3 B = new Vector3(0f, 0f, 0f);
        for (int i = 0; i < line.positionCount; i++)
        {
            B = (1f - t) * (1f - t) * (1f - t) * point0
                + 3f * (1f - t) * (1f - t) * t * point1
                + 3f * (1f - t) * t * t * point2 + t * t * t * point3;
            line.SetPosition(i, B);
            t += (1 / (float)(line.positionCount - 1));
        }
    }

    /// <summary>
    /// Doubles single quotes so the value can sit inside an N'...' literal in the SQL text built
    /// below. Null is returned unchanged.
    /// </summary>
    static string Escape(string value)
    {
        return value == null ? value : value.Replace("'", "''");
    }

    /// <summary>
    /// Runs in this order each frame: link curves, lazy partner resolution, drag handling, then
    /// button visibility and portrait.
    /// </summary>
    void Update() {
        #region Line
        if (node.parent != null)
        {
            // The control points sit directly above or below each end at the vertical midpoint,
            // giving an elbow-shaped curve. Example: this node at (0,0) and parent at (4,2) give
            // controls (0,1) and (4,1), all at z 0.1.
            Vector3[] points = new Vector3[4];
            points[0] = new Vector3(transform.position.x, transform.position.y, .1f);
            points[2] = new Vector3(node.parent.transform.position.x, (transform.position.y + node.parent.transform.position.y) / 2, .1f);
            points[1] = new Vector3(transform.position.x, (transform.position.y + node.parent.transform.position.y) / 2, .1f);
            points[3] = new Vector3(node.parent.transform.position.x, node.parent.transform.position.y, .1f);
            DrawCubicBezierCurve(lines[0], points[0], points[1], points[2], points[3]);
        }
        else
        {
            // With no parent, the line is collapsed to four points at the origin so no curve
            // shows.
            lines[0].positionCount = 4;
            lines[0].SetPositions(new Vector3[4]);
        }
        // Resolves the partner lazily by scanning preNodes for the node whose Id equals PartnerId
        // and that already has a place. It sets this side's partner reference and the other
        // model's PartnerId. The scan repeats every frame until such a node exists.
        if(node.PartnerId!=0 && node.partner==null)
        {
            foreach(Classes.Node n in ENManager.instance.preNodes)
            {
                if(n.Id==node.PartnerId)
                {
                    if(n.place!=null)
                    {
                        node.partner = n.place;
                        n.PartnerId = node.Id;
                        break;
                    }
                }
            }
        }
        // Only a Gender 0 node draws the partner curve, so a couple gets a single curve.
        if (node.partner != null && node.Gender==0)
        {
            Vector3[] points = new Vector3[4];
            points[0] = new Vector3(transform.position.x, transform.position.y, .1f);
            points[2] = new Vector3(node.partner.transform.position.x, (transform.position.y + node.partner.transform.position.y) / 2, .1f);
            points[1] = new Vector3(transform.position.x, (transform.position.y + node.partner.transform.position.y) / 2, .1f);
            points[3] = new Vector3(node.partner.transform.position.x, node.partner.transform.position.y, .1f);
            DrawCubicBezierCurve(lines[1], points[0], points[1], points[2], points[3]);
        }
        else
        {
            lines[1].SetPositions(new Vector3[4]);
        }
        #endregion
        // Drag mode, entered when connect() sets connectable; the curve follows the pointer while
        // the left button is held.
        if (connectable.Length>0)
        {
            // The pointer is converted to world space and flattened to z 0, so distances below
            // ignore depth.
            var worldPoint = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
            Vector3 pointer = new Vector3(worldPoint.x, worldPoint.y, 0);

            if (Input.GetMouseButton(0))
            {
                // The curve starts at the Logo/cut handle, or at Logo/wedding for a wedding drag,
                // and is drawn on the matching line.
                Transform handle = transform.Find("Logo/cut");
                if (connectable.Contains("wedding"))
                {
                    handle = transform.Find("Logo/wedding");
                }
                Vector3[] points = new Vector3[4];
                points[0] = new Vector3(handle.position.x, handle.position.y, .1f);
                points[2] = new Vector3(pointer.x, (handle.position.y + pointer.y) / 2, .1f);
                points[1] = new Vector3(handle.position.x, (handle.position.y + pointer.y) / 2, .1f);
                points[3] = new Vector3(pointer.x, pointer.y, .1f);
                if (connectable.Contains("wedding"))
                {
                    DrawCubicBezierCurve(lines[1], points[0], points[1], points[2], points[3]);
                }
                else
                {
                    DrawCubicBezierCurve(lines[0], points[0], points[1], points[2], points[3]);
                }
            }
            else
            {
                if (connectable.Contains("wedding"))
                {
                    lines[1].positionCount = 4;
                    lines[1].SetPositions(new Vector3[4]);
                }
                else
                {
                    lines[0].positionCount = 4;
                    lines[0].SetPositions(new Vector3[4]);
                }
            }

            // On release, searches all objects tagged Node for the one nearest the pointer.
            if (Input.GetMouseButtonUp(0))
            {
                var clicked = GameObject.FindGameObjectsWithTag("Node");

                for (int i = 0; i < clicked.Length; i++)
                {
                    GameObject closestRessource = null;
                    var distance = Mathf.Infinity;
                    var position = pointer;

                    // Squared distances are enough for picking the minimum. This node's own object
                    // is skipped, so it cannot link to itself.
                    foreach (GameObject res in clicked)
                    {
                        var diff = res.transform.position - position;
                        var curDistance = diff.sqrMagnitude;

                        if (curDistance < distance && res != gameObject)
                        {
                            distance = curDistance;
                            closestRessource = res;
                        }
                    }

                    // The drop counts only when the nearest node lies within one world unit of the
                    // pointer.
                    if (closestRessource && Vector3.Distance(closestRessource.transform.position, pointer) < 1)
                    {
                        NodeManager nd = closestRessource.GetComponentInChildren<NodeManager>();

                        if (connectable.Equals("wedding"))
                        {
                            // A wedding is refused when the target has the same Gender, is this
                            // node's parent, is a sibling sharing a non-zero ParentId, already has
                            // a partner, or is the partner of this node's parent. The toast
                            // depends on whether the target is unsaved (Id 0), and the drag ends.
                            if (nd.node.Gender == node.Gender || nd.node.Id==node.ParentId || (node.ParentId!=0 && nd.node.ParentId==node.ParentId) || nd.node.PartnerId != 0 || (node.parent && nd.node.Id == node.parent.node.PartnerId))
                            {
                                if (nd.node.Id == 0)
                                {
                                    NEN.instance.Toast("اول ذخیرش کن");
                                }
                                else
                                {
                                    NEN.instance.Toast("اصلا این کار شدنیه؟");
                                }
                                connectable = "";
                                return;
                            }
                        }
                        else if (nd.node.PartnerId==node.Id || nd.node.Gender == 1 || nd.node.Id == node.PartnerId)
                        {
                            if (nd.node.Id == 0)
                            {
                                NEN.instance.Toast("اول ذخیرش کن");
                            }
                            connectable = "";
                            return;
                        }

                        if (connectable.Equals("wedding"))
                        {
                            // Both models receive the partner id in memory. Only this node is
                            // marked not done, so only this node's record is saved later.
                            node.partner = closestRessource.GetComponent<NodeManager>();
                            node.PartnerId = node.partner.node.Id;
                            node.partner.node.PartnerId = node.Id;
                        }
                        else
                        {
                            // The node is removed from the old parent's child list before being
                            // added to the new one, so it is never in two lists. Reparenting the
                            // transform makes localPosition relative to the new parent.
                            if (node.parent)
                            {
                                node.parent.node.nodes.Remove(node);
                            }
                            node.parent = closestRessource.GetComponent<NodeManager>();
                            node.parent.node.nodes.Add(node);
                            node.ParentId = node.parent.node.Id;
                            transform.parent = node.parent.transform;
                            HintSystem.instance.Done(4);
                        }

                        node.X = transform.localPosition.x;
                        node.Y = transform.localPosition.y;
                        
                        // Marks the change as unsaved; nothing is sent until UpdateNode runs.
                        done = false;
                    }
                    connectable = "";

                }
            }
        }

        beat.enabled = ENManager.instance.target == this;
        // X and Y mirror localPosition every frame, so saved coordinates are always relative to
        // the parent transform.
        node.X = transform.localPosition.x;
        node.Y = transform.localPosition.y;
        // A viewer with Roll -1 never sees the unsaved marker, because done is forced true.
        if (ENManager.instance.MyNode.Roll == -1)
        {
            done = true;
        }
        transform.Find("Logo/done").gameObject.SetActive(!done);
        // Close hides all children together, so the first child's hidden flag stands for the whole
        // set.
        transform.Find("Logo/childs").gameObject.SetActive(node.nodes.Count>0 && node.nodes[0].place.hidden);
        // The Logo/housband icon shows when a partner exists but neither side's partner line
        // object is active.
        transform.Find("Logo/housband").gameObject.SetActive(node.partner && !lines[1].gameObject.activeSelf && !node.partner.lines[1].gameObject.activeSelf);
        // Gates most buttons: the node must be saved, have no pending changes, be the current
        // target, and the viewer's Roll must be above zero.
        bool ownerButton = node.Id>0 && done && ENManager.instance.target == this && ENManager.instance.MyNode.Roll > 0;
        transform.Find("Logo/sort").gameObject.SetActive(ownerButton && node.nodes.Count!=0);
        // Because && binds tighter than ||, an unsaved node (Id 0) always shows Logo/remove. A
        // saved node also needs ownerButton, no children, not main, Roll other than 2, and not
        // block.
        transform.Find("Logo/remove").gameObject.SetActive(node.Id==0 || (node.Id > 0 && done) && ownerButton && node.nodes.Count==0 && node.isMain==0 && node.Roll!=2 && !node.block);
        transform.Find("Logo/cut").gameObject.SetActive(ownerButton && node.isMain!=1 && !node.block);
        // The partner line object is active during any drag, or while the partner is visible and
        // either member of the pair is the target.
        lines[1].gameObject.SetActive(connectable.Length>0 || (node.partner && !node.partner.hidden && (ENManager.instance.target == node.partner || ENManager.instance.target == this)));
        transform.Find("Logo/wedding").gameObject.SetActive(ownerButton && node.Gender==0 && !node.block);
        transform.Find("Logo/ring1/Death").gameObject.SetActive(node.Death==1);
        // Button sprites switch between their link and unlink forms depending on whether ParentId,
        // UserId/Roll or PartnerId is set.
        transform.Find("Logo/cut").GetComponent<SpriteRenderer>().sprite = Task.FindSprite(node.ParentId!=0 ? "close" : "connect");
        transform.Find("Logo/roll").GetComponent<SpriteRenderer>().sprite = Task.FindSprite(node.UserId!=0 && node.Roll!=-1 ? "roll_on" : "roll_off");
        transform.Find("Logo/wedding").GetComponent<SpriteRenderer>().sprite = Task.FindSprite(node.PartnerId != 0 ? "close_wedding" : "wedding");

        transform.Find("Logo/add").gameObject.SetActive(ownerButton && node.Gender==0 && !node.block);
        // The roll toggle needs a viewer with Roll 2 and a linked user who is not Roll 2 and is
        // not the tree's creator.
        transform.Find("Logo/roll").gameObject.SetActive(ownerButton && node.UserId!=0 && ENManager.instance.MyNode.Roll==2 && node.Roll!=2 && node.UserId!=NEN.instance.SelectedTree.CreatorId);
        transform.Find("Logo/details").gameObject.SetActive(node.Id > 0 && done && this == ENManager.instance.target && (!node.block || node.isMain==1 || HintSystem.instance.Selected.id==3));
        // The Edit panel shows only for an unsaved, targeted node while the viewer's Roll is above
        // zero; UpdateNode reads the name from it.
        transform.Find("Logo/Edit").gameObject.SetActive(node.Id == 0 && !done && this == ENManager.instance.target && ENManager.instance.MyNode.Roll>0);
        // Portrait and ring updates run only while the Logo renderer is visible.
        if (Task.IsObjectVisible(transform.Find("Logo").GetComponent<MeshRenderer>()))
        {
            if (Task.IsTextValid(node.Image))
            {
                transform.Find("Logo/ring1/black").GetComponent<SpriteRenderer>().enabled=true;
                picasso.Load(this, transform.Find("Logo").gameObject, node.Image);
                // The ring tint follows Roll for a linked user. Example: UserId 5 with Roll 1
                // picks colors[1], while UserId 0 picks colors[3].
                transform.Find("Logo/ring1").GetComponent<SpriteRenderer>().color = node.UserId!=0 ? node.Roll == 2 ? colors[2] : node.Roll == 1 ? colors[1] : colors[0] : colors[3];
                                    
            }
            else 
            {
                transform.Find("Logo/ring1").GetComponent<SpriteRenderer>().color = colors[4];
                transform.Find("Logo/ring1/black").GetComponent<SpriteRenderer>().enabled=false;
                if (node.Gender == 1)
                {
                    // Gender 1 uses the texture set with the "2" suffix; the prefix depends on
                    // UserId and Roll, as in the ring tint.
                    transform.Find("Logo").GetComponent<Renderer>().material.mainTexture = Task.FindTexture(node.UserId != 0 ? node.Roll == 2 ? "user_manager2" : node.Roll == 1 ? "user_editor2" : "user_connect2" : "user_holder2");
                }else
                {
                    transform.Find("Logo").GetComponent<Renderer>().material.mainTexture = Task.FindTexture(node.UserId != 0 ? node.Roll == 2 ? "user_manager": node.Roll == 1 ? "user_editor" : "user_connect" : "user_holder");
                }
            }
        }
    }
    /// <summary>
    /// Shows only the direct children; each child's own children keep their state.
    /// </summary>
    public void JustOpen()
    {
        if (node.nodes.Count > 0)
        {
            foreach (Classes.Node n in node.nodes)
            {
                n.place.Open(false);
            }
        }
    }

    /// <summary>
    /// With clicked true this is a user toggle: if the first child is hidden, all direct children
    /// are shown; otherwise the subtree below is collapsed while this node stays visible. With
    /// clicked false it is the recursive step and also hides this node. An unparented partner of a
    /// Gender 0 node is hidden along with it during recursion and shown when clicked.
    /// </summary>
    public void Close(bool clicked)
    {
        if (node.Gender == 0 && node.partner && node.partner.node.ParentId==0)
        {
            if (!clicked)
            {
                node.partner.Close(false);
            }
            else
            {
                node.partner.Open(false);
            }
        }
        if (clicked && node.nodes.Count > 0 && node.nodes[0].place.hidden)
        {
            foreach (Classes.Node n in node.nodes)
            {
                n.place.Open(false);
            }
        }
        else
        {
            // Iterates a copy because Remove edits node.nodes. Unsaved children are removed rather
            // than hidden.
            foreach (Classes.Node n in node.nodes.ToArray())
            {
                if (n.Id == 0)
                {
                    n.place.Remove();
                }
                else
                {
                    n.place.Close(false);
                }
            }
            if (!clicked)
            {
                hidden = true;
                GetComponent<BoxCollider>().enabled = false;
                lines[0].enabled = false;
                lines[1].enabled = false;
                transform.Find("Logo").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Refuses while the node has children. A saved node is sent as an update with NodeActive 0 and
    /// is destroyed in jobs when the reply confirms it; an unsaved node is destroyed at once.
    /// </summary>
    public void Remove()
    {
        if (node.nodes.Count > 0)
        {
            Task.Toast("فرزند دارد!");
            return;
        }
        node.NodeActive = 0;
        if (node.parent)
        {
            node.parent.node.nodes.Remove(node);
        }
        ENManager.instance.preNodes.Remove(node);
        if (node.Id != 0)
        {
            UpdateNode();
        }else
        {
            Destroy(gameObject);
        }
    }
    /// <summary>
    /// Starts a drag; Update reads the string to choose between a wedding and a parent link.
    /// </summary>
    public void connect(string connectType)
    {
        connectable = connectType;
    }

    /// <summary>
    /// Adds the parent's X/Y to convert the node's local coordinates into the parent's frame before
    /// unparenting. Example: parent X 3 and child X -2 give child X 1.
    /// </summary>
    public void Cut()
    {
        if (node.ParentId == 0)
        {
            return;
        }
        if (node.parent != null)
        {
            node.parent.node.nodes.Remove(node);
            node.X = node.X + node.parent.node.X;
            node.Y = node.Y + node.parent.node.Y;
            node.parent = null;
            transform.parent = null;
        }
        node.ParentId = 0;
        // Empties the parent line; Update collapses it again next frame since there is no parent.
        lines[0].SetVertexCount(0);
        UpdateNode();
    }
    /// <summary>
    /// Clears the link on both models in memory, but only this node's record is sent in UpdateNode.
    /// </summary>
    public void CutWedding()
    {
        if(node.PartnerId==0)
        {
            Task.Toast("باید انگشت خود را روی حلقه بکشید");
            return;
        }
        if(node.partner)
        {
            node.partner.node.PartnerId = 0;
            if(node.partner.node.partner)
            {
                node.partner.node.partner = null;
            }
        }
        if(node.partner)
        {
            node.partner = null;
        }
        node.PartnerId = 0;
        lines[1].SetVertexCount(0);
        UpdateNode();
    }
    /// <summary>
    /// Toggles between -1 and 1; any other value, including 0 or 2, becomes -1. getChanges sends a
    /// push when the new Roll is above zero.
    /// </summary>
    public void ChangeRoll() {
        if(node.Roll==-1)
        {
            node.Roll = 1;
        }else{
            node.Roll=-1;
        }
        UpdateNode();
    }
    /// <summary>
    /// Lays the children out in a row two units below this node, spaced two apart. They go right
    /// when Jad lies left of this node and left otherwise; for example, with Jad on the left, child
    /// 2 goes to x + 4. Each child then sorts its own subtree and is marked not done so its
    /// position is saved later.
    /// </summary>
    public void Sort()
    {
        Open(true);
        for(int i=0;i<node.nodes.Count;i++)
        {
            Classes.Node n=node.nodes[i];
            n.place.transform.position=new Vector3(transform.position.x+(i*(ENManager.instance.Jad.transform.position.x<n.parent.transform.position.x ? 2 : -2)),transform.position.y-2,n.place.transform.position.z);
            n.place.Sort();
            n.place.done=false;
        }
    }
    /// <summary>
    /// The argument is not read; this reverses the hiding done by Close(false).
    /// </summary>
    void Open(bool v) {
        hidden = false;
        GetComponent<BoxCollider>().enabled = true;
        lines[0].enabled = true;
        lines[1].enabled = true;
        transform.Find("Logo").gameObject.SetActive(true);
    }

    /// <summary>
    /// Binds the model and places it, then, for a saved node, finds its children in preNodes by
    /// ParentId and instantiates NodeP for each. The subtree is built depth-first, and node.nodes
    /// is filled here rather than read.
    /// </summary>
    internal void init(Classes.Node newNode,NodeManager newParent) {
        node = newNode;
        if(newParent)
        {
            node.parent = newParent;
        }
        setValue();
        if(node.Id!=0){
            foreach (Classes.Node n in ENManager.instance.preNodes)
            {
                if (n.ParentId == node.Id)
                {
                    NodeManager nd = Instantiate(ENManager.instance.NodeP);
                    nd.init(n,this);
                    nd.node.place.transform.parent = node.place.transform;
                    node.nodes.Add(n);
                }
            }
        }
    }

    /// <summary>
    /// When ParentId is non-zero, node.parent must already be assigned, because its transform is
    /// used. X and Y are applied as local coordinates.
    /// </summary>
    void setValue() {
        node.place=this;
        name = node.Name;
        if (node.ParentId != 0) {
            transform.parent = node.parent.transform;
        }
        transform.localPosition = new Vector3(node.X, node.Y, 0);
        transform.Find("Logo/Name").GetComponent<TextView>().newText = node.Name;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Does nothing while hint 4 is selected. Otherwise it notifies the previous target, reveals
    /// hidden ancestors and an unparented partner, and only warns about unsaved changes. Any
    /// unsaved gallery aborts before the target changes; otherwise this node becomes the target and
    /// the camera animates.
    /// </summary>
    public void SetTarget() {
        if(HintSystem.instance.Selected.id==4)
        return;
        if (ENManager.instance.target && ENManager.instance.target != this) {
            ENManager.instance.target.EmptyTarget();
        }
        if(hidden)
        OpenParents();
        if(node.Gender==0 && node.partner && node.partner.node.ParentId==0)
        {
            node.partner.Open(false);
        }
        if(node.Id > 0 && !done)
        Task.Toast("برگ را ذخیره کنید!");
        foreach(Classes.Gallery g in  ENManager.instance.preGallerys){
            if(g.Id==0)
            {
                Task.Toast("گالری هات رو ذخیره کنید!");
                return;
            }
        }
        if(node.partner)
        {
            node.partner.OpenParents();
        }
        ENManager.instance.galleryTarget = null;
        ENManager.instance.target = this;
        CameraManager.instance.anim = true;
        if(node.isMain==1)
        {
            HintSystem.instance.Done(1);
        }
        // The hint object shows for a linked user whose Roll is not 2 until hints[6] is done.
        if(node.Roll != 2 && node.UserId>0 && !HintSystem.instance.hints[6].done)
        {
            hint.gameObject.SetActive(true);
            HintSystem.instance.MakeHint(7);
            HintSystem.instance.Done(7);
        }else
        {
            hint.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Called on the previous target when another node is selected. It only acts when preNodes
    /// holds exactly two nodes and this node's Family fails IsTextValid.
    /// </summary>
    public void EmptyTarget()
    {
        if(ENManager.instance.preNodes.Count==2 && !Task.IsTextValid(node.Family))
        {
            if(node.isMain==1)
            {
                HintSystem.instance.MakeHint(1);
            }else if(HintSystem.instance.Check(2))
            {
                HintSystem.instance.MakeHint(3);
            }
        }
    }
    /// <summary>
    /// Walks up the parent chain, opening each ancestor's children, so the path from the root down
    /// to this node becomes visible.
    /// </summary>
    public void OpenParents() {
        JustOpen();
        if (node.parent) {
            node.parent.OpenParents();
        }
    }

    /// <summary>
    /// Returns while the Loading overlay is active, so only one request runs at a time. An unsaved
    /// node takes its name from the Edit input. A name shorter than three characters refocuses that
    /// input and aborts the save.
    /// </summary>
    public void UpdateNode()
    {
        if (NEN.instance.Loading.activeSelf) return;
        InputField nameInput =transform.Find("Logo/Edit/Name").GetComponentInChildren<InputField>();
        
        if (node.Id == 0)
        {
            node.Name = nameInput.text;
        }
        
        if (!Task.IsTextValid(node.Name) || node.Name.Length<3)
        {
            Task.Toast("نام برای فرد انتخاب کنید!");
            ENManager.instance.target = this;
            nameInput.Select();
            nameInput.ActivateInputField();
            EventSystem.current.SetSelectedGameObject(nameInput.gameObject, null);
            nameInput.OnPointerClick(new PointerEventData(EventSystem.current));
            return;
        }
        NEN.instance.Loading.gameObject.SetActive(true);
        Dictionary<string, object> obj = new Dictionary<string, object>();
        obj.Add("model", "NodeTbl as A");
        if (node.Id == 0)
        {
            // InvariantCulture keeps the decimal point in X and Y regardless of device locale. For
            // an insert, the where clause orders the tree's rows by Id descending, so Top 1
            // returns the newest row and gives the node its new Id.
            string sql = string.Format(CultureInfo.InvariantCulture, "insert into NodeTbl (X,Y,Name,TreeId,ParentId,PartnerId,Gender) values ({0},{1},N'{2}',{3},{4},{5},{6})", node.X, node.Y, Escape(node.Name), NEN.instance.SelectedTree.Id, node.ParentId, node.PartnerId, node.Gender);
            obj.Add("where", " TreeId=" + NEN.instance.SelectedTree.Id + " order by Id desc ");
            obj.Add("update", sql);
            ENManager.instance.SendPush(ENManager.instance.MyNode.Name+" "+ENManager.instance.MyNode.Family + " یک برگ اضافه کرد ");
        }
        else
        {
            // Writes only the columns that getChanges finds different from BackUp.
            obj.Add("update", "update NodeTbl set "+getChanges()+" where Id="+node.Id);
            obj.Add("where", " Id=" + node.Id);
        }
        // The subquery fills UserId from the active user row with the same phone, which drives the
        // ring, roll and profile logic.
        obj.Add("select", " Top 1 *,(select Id from UserTbl where A.Phone=Phone and Active=1) as UserId ");
        StartCoroutine(NEN.instance.WS.UpdateItem(obj, jobs));
    }

    /// <summary>
    /// Builds a comma-separated SET list of fields that differ from BackUp, sending push notices as
    /// a side effect before the request is made. Y is always appended last without a comma, so the
    /// list is never empty and never ends in a comma. Example: if only Name changed, the result is
    /// "Name =N'...',Y =1.5".
    /// </summary>
    private string getChanges()
    {
        string returnSql="";
        if(!BackUp.Name.Equals(node.Name))
        {
            returnSql += "Name =N'" + Escape(node.Name) + "',";
        }
        if(!BackUp.Family.Equals(node.Family))
        {
            returnSql += "Family =N'" + Escape(node.Family) + "',";
            if(node.isMain==1)
            {
                // A Family change on the main node also updates the selected tree's Family at
                // once.
                NEN.instance.SelectedTree.Family=node.Family;
            }
        }
        if(!BackUp.Description.Equals(node.Description))
        {
            returnSql += "Description =N'" + Escape(node.Description) + "',";
        }
        if(!BackUp.Roll.Equals(node.Roll))
        {
            returnSql += "Roll =" + node.Roll + ",";
            if(node.Roll>0)
            {
                ENManager.instance.SendPush(node.Key,ENManager.instance.MyNode.Name+" "+ENManager.instance.MyNode.Family+" شما رو مدیر کرد ");
            }
        }
        if (!BackUp.ParentId.Equals(node.ParentId))
        {
            returnSql += "ParentId =" + node.ParentId + ",";
            if(node.ParentId!=0)
            {
                ENManager.instance.SendPush(ENManager.instance.MyNode.Name+" "+ENManager.instance.MyNode.Family+" یک فرزند را اضافه کرد ");
            }
        }
        if (!BackUp.PartnerId.Equals(node.PartnerId))
        {
            returnSql += "PartnerId =" + node.PartnerId + ",";
            if(node.PartnerId!=0)
            {
                ENManager.instance.SendPush(ENManager.instance.MyNode.Name+" "+ENManager.instance.MyNode.Family+" یک ذوج را اضافه کرد ");
            }
        }
        if (!BackUp.NodeActive.Equals(node.NodeActive))
        {
            returnSql += "NodeActive =" + node.NodeActive + ",";
            if(node.NodeActive==0)
            {
                ENManager.instance.SendPush(ENManager.instance.MyNode.Name+" "+ENManager.instance.MyNode.Family+" برگی را حذف کرد ");
            }
        }
        
        if (!BackUp.Gender.Equals(node.Gender))
        {
            returnSql += "Gender =" + node.Gender + ",";
        }
        if (!BackUp.Death.Equals(node.Death))
        {
            returnSql += "Death =" + node.Death + ",";
        }
        if (!BackUp.Image.Equals(node.Image))
        {
            returnSql += "Image =N'" + Escape(node.Image) + "',";
        }
        if (!BackUp.Phone.Equals(node.Phone))
        {
            if(!Task.IsTextValid(BackUp.Phone))
            {
                SendInvaitNotif=true;
            }
            returnSql += "Phone =N'" + Escape(node.Phone) + "',";
        }
        // Notifies the linked user when the Name or Phone column appears in the SQL built so far.
        if (returnSql.Contains("Name") || returnSql.Contains("Phone"))
        {
            if(node.UserId>0)
            {
                ENManager.instance.SendPush(node.Key,ENManager.instance.MyNode.Name+" "+ENManager.instance.MyNode.Family+" مشخصات شما رو ویرایش کرد ");
            }
        }
        if (!BackUp.X.Equals(node.X))
        {
            returnSql += "X =" + node.X.ToString(CultureInfo.InvariantCulture) + ",";
        }
        returnSql +="Y =" + node.Y.ToString(CultureInfo.InvariantCulture);
        return returnSql;
    }

    /// <summary>
    /// Only one unsaved node may exist: if any preNodes entry has Id 0, it becomes the target and
    /// nothing is added. Otherwise a child is created, registered in both lists, targeted and
    /// passed to UpdateNode. A name shorter than three characters in its Edit input prompts the
    /// user instead of saving.
    /// </summary>
    public void Add()
    {
        bool flag=false;
        foreach (Classes.Node n in ENManager.instance.preNodes)
            {
                if(n.Id==0) {flag=true;ENManager.instance.target = n.place;break;}
            }
        if(flag)return;
        Classes.Node child = new Classes.Node(node,"clone");
        NodeManager nd = Instantiate(ENManager.instance.NodeP);
        nd.init(child,node.place);
        nd.done=false;
        nd.node.place.transform.parent = node.place.transform;
        nd.SetTarget();
        node.nodes.Add(child);
        ENManager.instance.preNodes.Add(child);
        nd.UpdateNode();
        HintSystem.instance.Done(4);
    }

    /// <summary>
    /// Shared callback for Update and Select requests; NotSelected results are ignored. On a
    /// successful Update it reloads the first returned row, reapplies position and name,
    /// re-inherits Family, may send the invite push, and resets connectable and BackUp. The Loading
    /// overlay is hidden afterwards in every handled case.
    /// </summary>
    void jobs(Classes.Result res) {
        
        if (res.result != Classes.Result.Error.NotSelected ) {
            switch (res.result) {
                case Classes.Result.Error.Succsess:
                    switch (res.id) {
                        case Classes.Request.Update:
                            done = true;
                            node.setIn((JSONObject)res.obj[0]);
                            setValue();
                            if(node.NodeActive==0)
                            {
                                NEN.instance.Loading.gameObject.SetActive(false);
                                // Destroy takes effect at the end of the frame, so the rest of
                                // this case still runs.
                                Destroy(gameObject);
                            }
                            if (node.isMain != 1)
                            {
                                node.Family = node.parent ? node.parent.node.Family : node.Family;
                            }else{
                                NEN.instance.SelectedTree.Family = node.Family;
                            }
                            if(SendInvaitNotif && Task.IsTextValid(node.Key))
                            {
                                ENManager.instance.SendPush(node.Key," شما به خانواده "+ENManager.instance.tree.Family+" اضافه شدید ");
                            }
                            SendInvaitNotif=false;
                            connectable="";
                            // BackUp is refreshed last, so the next diff starts from the saved
                            // state.
                            BackUp.setIn(node.getJson());
                            break;
                        case Classes.Request.Select:
                            Classes.User responsedUser=new Classes.User((JSONObject)res.obj[0]);
                            OpenProfile(responsedUser);
                        break;
                        
                    }

                    break;
                case Classes.Result.Error.ERROR_Result: Task.Toast(res.message); break;
            }

            NEN.instance.Loading.gameObject.SetActive(false);
            res = new Classes.Result();
        }
    }

    /// <summary>
    /// Instantiates the profile panel under the UI root and initialises it with this node.
    /// </summary>
    private void OpenProfile(Classes.User user)
    {
        NodeProfile np = Instantiate(ENManager.instance.nodeProileP,ENManager.instance.ui.transform);
        np.gameObject.SetActive(true);
        np.init(this);
    }

    /// <summary>
    /// Unsaved galleries block it. A node with no linked user opens an empty profile without a
    /// request. Otherwise it selects the UserTbl row with this node's phone, lowest Id first, and
    /// jobs opens the profile from it.
    /// </summary>
    public void OpenDetail()
    {
        foreach(Classes.Gallery g in  ENManager.instance.preGallerys){
            if(g.Id==0)
            {
                Task.Toast("گالری هات رو ذخیره کنید!");
                return;
            }
        }
        if(node.UserId==0) {OpenProfile(new Classes.User());return;}
        if (NEN.instance.Loading.activeSelf) return;
        
        NEN.instance.Loading.gameObject.SetActive(true);
        Dictionary<string, object> obj = new Dictionary<string, object>();
        obj.Add("model", "UserTbl as A");
        obj.Add("where", " Phone=N'"+Escape(node.Phone)+"' order by Id ");
        obj.Add("select", "*");
        StartCoroutine(NEN.instance.WS.Select(obj, jobs));
    }
}
