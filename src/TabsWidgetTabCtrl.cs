/// <summary>
/// One tab button driven by the hash under "item". setData applies the optional "state_sprites",
/// turns the "selected" flag into ToggleButtonCtrl state 1 or 0, and sets the "label" text and the
/// optional "icon" sprite. It then sizes the tab from the label. Clicks go to the parent
/// TabsWidgetCtrl; setSelected changes the state, and getData returns the item hash.
/// </summary>
[System.Serializable]
public class TabsWidgetTabCtrl : ScrollWidgetCtrl
{
    public UILabel Label;
    public UISprite Icon;

    private System.Collections.Hashtable _data;

    public virtual void setData(object data)
    {
        _data = data as System.Collections.Hashtable;
        var item_raw = _data["item"];
        if (!(item_raw is System.Collections.Hashtable)) item_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(item_raw, typeof(System.Collections.Hashtable));
        var item = (System.Collections.Hashtable)item_raw;
        // state_sprites is assigned before setState below, so the chosen state already uses this
        // tab's own sprite names.
        if (!(Boo.Lang.Runtime.RuntimeServices.EqualityOperator(item["state_sprites"], null)))
        {
            var toggle_ctrl = (ToggleButtonCtrl)GetComponent(typeof(ToggleButtonCtrl));
            var state_sprites = item["state_sprites"];
            if (!(state_sprites is string)) state_sprites = Boo.Lang.Runtime.RuntimeServices.Coerce(state_sprites, typeof(string));
            toggle_ctrl.state_sprites = (string)state_sprites;
        }

        // Only a value equal to true selects the tab; a missing entry gives state 0.
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(item["selected"], true))
        {
            ((ToggleButtonCtrl)GetComponent(typeof(ToggleButtonCtrl))).setState(1);
        }
        else
        {
            ((ToggleButtonCtrl)GetComponent(typeof(ToggleButtonCtrl))).setState(0);
        }

        // The text is set before the width is computed afterwards as the label's width plus 60;
        // for example, a 140-wide label gives a 200-wide tab.
        var label_raw = item["label"];
        if (!(label_raw is string)) label_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(label_raw, typeof(string));
        Label.text = (string)label_raw;
        if (!(Boo.Lang.Runtime.RuntimeServices.EqualityOperator(item["icon"], null)))
        {
            var item_icon_raw = item["icon"];
            if (!(item_icon_raw is string)) item_icon_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(item_icon_raw, typeof(string));
            Icon.spriteName = (string)item_icon_raw;
        }

        ((UIWidget)GetComponent(typeof(UIWidget))).width = ((UILabel)Label.GetComponent(typeof(UILabel))).width + 60;
    }

    public virtual void onClickTab()
    {
        var tab_ctrl = (TabsWidgetCtrl)GetComponentInParent(typeof(TabsWidgetCtrl));
        tab_ctrl.onClickTab(this);
    }

    public virtual void setSelected(bool selected)
    {
        if (selected)
        {
            ((ToggleButtonCtrl)GetComponent(typeof(ToggleButtonCtrl))).setState(1);
        }
        else
        {
            ((ToggleButtonCtrl)GetComponent(typeof(ToggleButtonCtrl))).setState(0);
        }
    }

    public virtual System.Collections.Hashtable getData()
    {
        return _data["item"] as System.Collections.Hashtable;
    }
}
