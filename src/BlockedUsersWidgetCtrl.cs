/// <summary>
/// Shows the "blocked" array that "feed/get_blocked_list" returns for the current user's id.
/// setOptions hides the empty-list label and makes the request. Its callback either sends the rows
/// to the DataListCtrl with the BlockedUserItem prefab or shows the label, then hides the loader
/// and lays the table out. Unblocking comes back from a row: it sends "feed/unblock_user" with that
/// row's id, then deactivates the row and repositions in the callback.
/// </summary>
[System.Serializable]
public class BlockedUsersWidgetCtrl : ScrollWidgetCtrl
{
    public UnityEngine.GameObject BlockedUserItem;
    public DataListCtrl List;
    public UILabel AlertLabel;
    public UnityEngine.GameObject Loader;

    public override void setOptions(System.Collections.Hashtable options)
    {
        base.setOptions(options);
        AlertLabel.gameObject.SetActive(false);
        renderItems();
    }

    private void renderItems()
    {
        var args = new Boo.Lang.Hash {
            {"touid", Main.instance.user.user_id},
            {"type", "profile_comments"}
        };

        IO.api("feed/get_blocked_list", args, (response) =>
        {
            var items_raw = response["blocked"];
            if (!(items_raw is UnityScript.Lang.Array)) items_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(items_raw, typeof(UnityScript.Lang.Array));
            var items = (UnityScript.Lang.Array) items_raw;
            this.renderResponse(items);
        }, new Boo.Lang.Hash());
    }

    private void renderResponse(UnityScript.Lang.Array items)
    {
        // If the callback runs after this component or its object has been destroyed, Unity's
        // overloaded bool check is false, and the method returns before touching any field.
        if (!this || !gameObject) return;

        if (items.length > 0)
        {
            List.SendMessage("renderItems",
                new Boo.Lang.Hash {
                    {"items", items},
                    {"componentType", BlockedUserItem}
                });
            AlertLabel.gameObject.SetActive(false);
        }
        else
        {
            AlertLabel.gameObject.SetActive(true);
        }

        Loader.SetActive(false);
        Reposition();
    }

    public virtual void Reposition()
    {
        ((UITable)List.GetComponent(typeof(UITable))).Reposition();
        // The table is laid out now and again after 0.01 seconds by _Reposition. That coroutine
        // belongs to this component and stops if its GameObject is deactivated or destroyed.
        StartCoroutine(_Reposition());
    }

    public virtual System.Collections.IEnumerator _Reposition()
    {
        yield return new UnityEngine.WaitForSeconds(0.01f);
        ((UITable)List.GetComponent(typeof(UITable))).Reposition();
    }

    public virtual void onClickBtnUnblock(BlockedUserItemCtrl blockedUserItem)
    {
        var params_ = new Boo.Lang.Hash {
            {"touid", Main.instance.user.user_id},
            {"f", blockedUserItem.getUID()},
            {"type", "profile_comments"}
        };

        IO.api("feed/unblock_user", params_, (response) =>
        {
            // The row is deactivated rather than destroyed, and the list is not fetched again, so
            // this local change is the only update to the view.
            blockedUserItem.gameObject.SetActive(false);
            this.Reposition();
        }, new Boo.Lang.Hash());
    }
}
