/*
 * Lists the user's trees and loads one into the editing scene. Start creates a button for each
 * tree in NEN.instance.trees and reopens the tree saved in SavedTree. Open stores the selection,
 * shows the loading overlay and requests the tree's nodes. jobs fills the nodes and chains a
 * gallery request, and galleryJobs fills the galleries, saves the tree id and loads the Manager
 * scene. The active overlay stops a second Open from starting while a load runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ENTree : MonoBehaviour
{
    public List<GameObject> trees=new List<GameObject>();
    public GameObject treeP, Content;
    void Start()
    {
        // Opened without the NEN singleton, the scene returns to login and builds nothing.
        if (!NEN.instance)
        {
            Application.LoadLevel("login");
            return;
        }
        foreach (var item in NEN.instance.trees)
        {
            GameObject x =Instantiate(treeP,Content.transform);
            x.name = item.Id.ToString();
            Button button = x.GetComponent<Button>();
            new Picasso().Load(this,x.GetComponentInChildren<RawImage>(),item.Logo);

            // Each foreach iteration has its own item variable, so every button opens its own
            // tree.
            button.onClick.AddListener(delegate { Open(item); });
            x.GetComponentInChildren<TextView_UI>().newText = item.Family;
            x.gameObject.SetActive(true);
            trees.Add(x);
          // Reopens the tree saved in SavedTree; once that load shows the overlay, any later call
          // to Open returns at once.
          if(  PlayerPrefs.GetInt("SavedTree",0)==item.Id)
            {
          Open(item);
            }
        }
    }
    public void Open(Classes.Tree tree)
    {
        // While the overlay is visible a load is already running, so the click is ignored.
        if (NEN.instance.Loading.activeSelf)
            return;
        NEN.instance.SelectedTree = tree;
        NEN.instance.Loading.gameObject.SetActive(true);
        Dictionary<string, object> column_values = new Dictionary<string, object>();
        column_values.Add("model", "NodeTbl as A");
        // Fetches active nodes of this tree, ordered by Id; the subquery adds a UserId column from
        // an active user with the same phone, which ENManager counts as connected when above zero.
        column_values.Add("where", " NodeActive=1 and TreeId=" + tree.Id + " order by Id " );
        column_values.Add("select", "*,(select Id from UserTbl where A.Phone=Phone and Active=1) as UserId");

        StartCoroutine(NEN.instance.WS.Select(column_values, jobs, false));

    }

    void jobs(Classes.Result res)
    {
        // Results whose code is None are ignored.
        if (res.result != Classes.Result.Error.None)
        {
            switch (res.result)
            {
                case Classes.Result.Error.Succsess:
                    if (res.id == Classes.Request.Select)
                    {
                       
                        // The node list is cleared before filling, so opening the same tree again
                        // does not duplicate its nodes.
                        NEN.instance.SelectedTree.nodes.Clear();

                        for (int i = 0; i < res.obj.Count; i++)
                        {
                            NEN.instance.SelectedTree.nodes.Add(new Classes.Node((JSONObject)res.obj[i]));
                        }
                       

                        Dictionary<string, object> column_values = new Dictionary<string, object>();
                        column_values.Add("model", "GalleryTbl as A");
                        column_values.Add("where", " Active=1 and TreeId=" + NEN.instance.SelectedTree.Id + " order by Id ");
                        column_values.Add("select", "*");

                        // The gallery request is chained to the node request, and returning here
                        // keeps the overlay up until galleryJobs finishes.
                        StartCoroutine(NEN.instance.WS.Select(column_values, galleryJobs, false));
                        return;

                    }

                    break;
                case Classes.Result.Error.ERROR_Time:
                    break;
                case Classes.Result.Error.ERROR_Result:

                    Task.Toast(res.message);
                    break;
                default:
                    break;
            }
            // On any other outcome the overlay is hidden, so Open can be tried again.
            NEN.instance.Loading.gameObject.SetActive(false);
            res = new Classes.Result();
        }
    }
    void galleryJobs(Classes.Result res)
    {
        if (res.result != Classes.Result.Error.None)
        {
            switch (res.result)
            {
                case Classes.Result.Error.Succsess:
                    if (res.id == Classes.Request.Select)
                    {
                        NEN.instance.SelectedTree.galleres.Clear();
                        for (int i = 0; i < res.obj.Count; i++)
                        {
                            NEN.instance.SelectedTree.galleres.Add(new Classes.Gallery((JSONObject)res.obj[i]));
                        }
                        // Saving the id makes the list scene reopen this tree until Back resets it
                        // to 0.
                        PlayerPrefs.SetInt("SavedTree",NEN.instance.SelectedTree.Id);
                        NEN.instance.LoadLevel("Manager");
                    }
                    break;
                case Classes.Result.Error.ERROR_Time:
                    break;
                case Classes.Result.Error.ERROR_Result:

                    Task.Toast(res.message);
                    break;
                default:
                    break;
            }
            NEN.instance.Loading.gameObject.SetActive(false);
            res = new Classes.Result();
        }
    }
}
