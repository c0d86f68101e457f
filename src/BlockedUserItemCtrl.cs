/// <summary>
/// Row in the blocked-users list. setData keeps the row hash, looks up the user by the id under
/// "item", and fills the avatar and the name. The two click handlers reuse that id: one opens the
/// profile and closes, the other hands the row to the enclosing BlockedUsersWidgetCtrl.
/// </summary>
[System.Serializable]
public class BlockedUserItemCtrl : ScrollWidgetCtrl
{
    public ThumbCtrl Thumb;

    public UILabel Name;

    private System.Collections.Hashtable _data;

    public virtual void setData(object data)
    {
        var data_raw = data;
        if (!(data_raw is System.Collections.Hashtable)) data_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(data_raw, typeof(System.Collections.Hashtable));
        _data = (System.Collections.Hashtable)data_raw;

        string uid = getUID();
        var user = Main.instance.userStore.getUser(uid);
        renderItem(user);
    }

    private void renderItem(UserBase user)
    {
        Thumb.setAvatar(user);
        var name_raw = user.name();
        if (!(name_raw is string)) name_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(name_raw, typeof(string));
        ((UILabel)Name.GetComponent(typeof(UILabel))).text = Util.ellipsis((string)name_raw, 29);
    }

    public virtual void onClickUserAvatar()
    {
        string uid = getUID();
        UIController.instance.showProfileWindow(uid);
        close();
    }

    public virtual string getUID()
    {
        // Returns null when the "item" entry is not a string. setData, the profile click and the
        // unblock request all pass this value on unchanged.
        return (_data as System.Collections.Hashtable)["item"] as string;
    }

    public virtual void onClickBtnUnblock()
    {
        // GetComponentInParent walks up the hierarchy, so the row must sit under a
        // BlockedUsersWidgetCtrl; otherwise ctrl is null and the call throws.
        var ctrl = (BlockedUsersWidgetCtrl)GetComponentInParent(typeof(BlockedUsersWidgetCtrl));
        ctrl.onClickBtnUnblock(this);
    }
}
