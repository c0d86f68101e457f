/// <summary>
/// One checkbox row for a debug setting, pushing its value to the parent DebugConsole.
/// </summary>
[System.Serializable]
public class DebugConsoleChkSettingItemCtrl : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject Label;

    private System.Collections.Hashtable _data;

    public virtual void setData(object data)
    {
        var _data = data as System.Collections.Hashtable;
        this._data = _data["item"] as System.Collections.Hashtable;
        var label_uLabel = ((UILabel)Label.GetComponent(typeof(UILabel)));
        var data_k_raw = this._data["k"];
        if (!(data_k_raw is string)) data_k_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(data_k_raw, typeof(string));
        label_uLabel.text = (string)data_k_raw;
        ((UIToggle)((UnityEngine.Component)(this)).gameObject.GetComponent(typeof(UIToggle))).value =
            Boo.Lang.Runtime.RuntimeServices.UnboxBoolean(this._data["v"]);
        // Applies the loaded value straight away so the fps and console objects match saved
        // settings.
        onClickCheckBox();
    }

    public virtual void onClickCheckBox()
    {
        // Requires a DebugConsole ancestor; every click saves the full settings table.
        var ctrl = (DebugConsole)((UnityEngine.Component)(this)).GetComponentInParent(typeof(DebugConsole));
        var key_raw = _data["k"];
        if (!(key_raw is string)) key_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(key_raw, typeof(string));
        ctrl.updateSettings((string)key_raw, ((UIToggle)((UnityEngine.Component)(this)).GetComponent(typeof(UIToggle))).value);
    }
}
