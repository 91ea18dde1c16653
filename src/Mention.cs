using UnityEngine;

public class Mention : MonoBehaviour
{
    public GalleryManager galleryManager;
    public NodeManager nodeManager;
    public TextView Name;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        // Requires a child named Name with a TextView.
        Name = transform.Find("Name").GetComponent<TextView>();
    }

    // Update is called once per frame
    void Update()
    {
        if (nodeManager)
        {
            // Re-copied every frame so the mention follows the node's logo and name.
            GetComponent<Renderer>().material.mainTexture = nodeManager.transform.Find("Logo").GetComponent<Renderer>().material.mainTexture;
            Name.newText = nodeManager.node.Name;
        }
    }

    public void Find()
    {
        nodeManager.SetTarget();
    }
    public void Remove()
    {
        galleryManager.RemoveMention(this);
    }
}
