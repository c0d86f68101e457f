/// <summary>
/// Checkbox row for one debug setting. setData shows the "k" key and sets the UIToggle from "v". It
/// then calls onClickCheckBox, which pushes the toggle's current value to the parent DebugConsole
/// through updateSettings.
/// </summary>
[System.Serializable]
public class DebugConsoleChkSettingItemCtrl : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject Label;

    private System.Collections.Hashtable _data;

    public virtual void setData(object data)
    {
        _data = (data as System.Collections.Hashtable)["item"] as System.Collections.Hashtable;
        var key_raw = _data["k"];
        if (!(key_raw is string)) key_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(key_raw, typeof(string));
        ((UILabel)Label.GetComponent(typeof(UILabel))).text = (string)key_raw;
        ((UIToggle)gameObject.GetComponent(typeof(UIToggle))).value =
            Boo.Lang.Runtime.RuntimeServices.UnboxBoolean(_data["v"]);
        // Calling the click handler here makes each rendered row save its value and apply the
        // matching object's visibility as soon as the list is built.
        onClickCheckBox();
    }

    public virtual void onClickCheckBox()
    {
        var ctrl = (DebugConsole)GetComponentInParent(typeof(DebugConsole));
        var key_raw = _data["k"];
        if (!(key_raw is string)) key_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(key_raw, typeof(string));
        ctrl.updateSettings((string)key_raw, ((UIToggle)GetComponent(typeof(UIToggle))).value);
    }
}
