/// <summary>
/// Renders the "BUTTON_HELP" item group without any request. Awake hides the empty-list label.
/// setOptions reads the group's "items" array and sorts it. It then either sends the array to the
/// DataListCtrl with the ButtonHelpItem prefab or shows the label when the array is empty. The
/// table is laid out twice: immediately and again after 0.01 seconds.
/// </summary>
[System.Serializable]
public class ButtonHelpWidgetCtrl : ScrollWidgetCtrl
{
    public UnityEngine.GameObject ButtonHelpItem;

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
        var group_raw = Items.getGroup("BUTTON_HELP");
        if (!(group_raw is System.Collections.Hashtable)) group_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(group_raw, typeof(System.Collections.Hashtable));
        var group = (System.Collections.Hashtable)group_raw;
        var items_raw = group["items"];
        if (!(items_raw is UnityScript.Lang.Array)) items_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(items_raw, typeof(UnityScript.Lang.Array));
        var items = (UnityScript.Lang.Array)items_raw;
        // Sorts descending by the integer in each item's "C"/"o" entry, because the comparator
        // returns b minus a. For example, "o" values "3", "1", "2" end up in the order 3, 2, 1.
        // Every item needs a "C" table, or the lookup throws.
        items.Sort((a, b) => 
            UnityScript.Lang.UnityBuiltins.parseInt((b["C"] as System.Collections.Hashtable)["o"] as string)
            - UnityScript.Lang.UnityBuiltins.parseInt((a["C"] as System.Collections.Hashtable)["o"] as string)
        );
        if (items.length > 0)
        {
            List.SendMessage("renderItems",
                new Boo.Lang.Hash {
                    {"items", items},
                    {"componentType", ButtonHelpItem}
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
