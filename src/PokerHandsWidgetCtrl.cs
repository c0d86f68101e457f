/// <summary>
/// Renders the "POKER_HANDS" item group. Awake hides the empty-list label. setOptions sends the
/// group's "items" array, unsorted, to the DataListCtrl with the PokerHandItem prefab, or shows the
/// label when the array is empty.
/// </summary>
[System.Serializable]
public class PokerHandsWidgetCtrl : ScrollWidgetCtrl
{
    public UnityEngine.GameObject PokerHandItem;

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
        var items_group_raw = Items.getGroup("POKER_HANDS");
        if (!(items_group_raw is System.Collections.Hashtable)) items_group_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(items_group_raw, typeof(System.Collections.Hashtable));
        var items_group = (System.Collections.Hashtable)items_group_raw;
        var items_raw = items_group["items"];
        if (!(items_raw is UnityScript.Lang.Array)) items_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(items_raw, typeof(UnityScript.Lang.Array));
        var items = (UnityScript.Lang.Array)items_raw;
        if (items.length > 0)
        {
            List.SendMessage("renderItems",
                new Boo.Lang.Hash {
                    {"items", items},
                    {"componentType", PokerHandItem}
                });
            AlertLabel.gameObject.SetActive(false);
        }
        else
        {
            AlertLabel.gameObject.SetActive(true);
        }

        // Reposition lays out the UITable now and again after 0.01 seconds through _Reposition,
        // which runs as a coroutine on this component.
        Reposition();
    }

    public virtual void Reposition()
    {
        ((UITable)List.GetComponent(typeof(UITable))).Reposition();
        StartCoroutine(_Reposition());
    }

    /// <summary>
    /// Yields a single 0.01 second wait, then repeats the layout; WaitForSeconds counts scaled
    /// time, so it follows Time.timeScale.
    /// </summary>
    public virtual System.Collections.IEnumerator _Reposition()
    {
        yield return new UnityEngine.WaitForSeconds(0.01f);
        ((UITable)List.GetComponent(typeof(UITable))).Reposition();
    }
}
