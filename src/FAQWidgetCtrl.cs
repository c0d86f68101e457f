/// <summary>
/// Renders the "FAQ" item group without any request. Awake hides the empty-list label. setOptions
/// takes the group's "items" array and sorts it. It then either passes the array to the
/// DataListCtrl with the FAQItem prefab or shows the label when the array is empty. The UITable is
/// laid out twice: once now and once after 0.01 seconds.
/// </summary>
[System.Serializable]
public class FAQWidgetCtrl : ScrollWidgetCtrl
{
    public UnityEngine.GameObject FAQItem;

    public DataListCtrl List;
    public UILabel AlertLabel;

    // Use this for initialization
    public virtual void Awake()
    {
        AlertLabel.gameObject.SetActive(false);
    }

    public override void setOptions(System.Collections.Hashtable options)
    {
        base.setOptions(options);
        renderItems();
    }

    private void renderItems()
    {
        var group_raw = Items.getGroup("FAQ");
        if (!(group_raw is System.Collections.Hashtable)) group_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(group_raw, typeof(System.Collections.Hashtable));
        var group = (System.Collections.Hashtable)group_raw;
        var items_raw = group["items"];
        if (!(items_raw is UnityScript.Lang.Array)) items_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(items_raw, typeof(UnityScript.Lang.Array));
        var items = (UnityScript.Lang.Array)items_raw;
        // Sorts descending by each item's "C"/"o" integer: the comparator gives b minus a, so "o"
        // values "2", "5", "1" come out 5, 2, 1. A missing "C" table throws.
        items.Sort((a, b) =>
            UnityScript.Lang.UnityBuiltins.parseInt((b["C"] as System.Collections.Hashtable)["o"] as string)
            - UnityScript.Lang.UnityBuiltins.parseInt((a["C"] as System.Collections.Hashtable)["o"] as string)
        );
        if (items.length > 0)
        {
            List.SendMessage("renderItems",
                new Boo.Lang.Hash {
                    {"items", items},
                    {"componentType", FAQItem}
                });
            AlertLabel.gameObject.SetActive(false);
        }
        else
        {
            AlertLabel.gameObject.SetActive(true);
        }

        Reposition();
    }

    public virtual void Reposition()
    {
        ((UITable)List.GetComponent(typeof(UITable))).Reposition();
        StartCoroutine(_Reposition());
    }

    public virtual System.Collections.IEnumerator _Reposition()
    {
        yield return new UnityEngine.WaitForSeconds(0.01f);
        ((UITable)List.GetComponent(typeof(UITable))).Reposition();
    }
}
