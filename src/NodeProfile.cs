/// <summary>
/// The profile card that NodeManager opens: a NodeEdit.
/// </summary>
public class NodeProfile : NodeEdit
{
}
