/*
 * Fills an edit panel from a NodeManager's node; until init is called the inputs and avatar show
 * nothing from the node.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
public class NodeEdit : MonoBehaviour
{
    public InputField Name,Description,Phone;
    public RawImage avatar;
    Picasso picasso=new Picasso();
    public NodeManager nodeManager;
    
    public void init(NodeManager nm){
        nodeManager=nm;
        print(nodeManager.node.Name);
        Name.text=nodeManager.node.Name;
        // Description and phone values that fail Task.IsTextValid show as empty fields rather than
        // their raw content.
        Description.text=Task.IsTextValid(nodeManager.node.Description)?nodeManager.node.Description:"";
        Phone.text=Task.IsTextValid(nodeManager.node.Phone)?nodeManager.node.Phone:"";
        picasso.Load(this,avatar,nodeManager.node.Image);
        
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
