using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class NameWindowCtrl : ClosableWindowCtrl
{
    public GameObject Name;

    public UILabel Message;

    public ThumbCtrl AvatarThumb;

    public NameWindowCtrl()
    {
    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void setOptions(object options)
    {
        base.setOptions(options);
        object user_name = ((UserBase)Main.instance.user).name();
        if (!(user_name is string)) user_name = RuntimeServices.Coerce(user_name, typeof(string));
        ((UIInput)(object)Name.GetComponent(typeof(UIInput))).value = (string)user_name;
        AvatarThumb.setAvatar((UserBase)Main.instance.user);
        // Only when the options carry re_eval_name equal to 1 is the prefilled name replaced.
        if (RuntimeServices.EqualityOperator((options as Hashtable)[(object)"re_eval_name"], (object)1))
        {
            object avh_object = ((UserBase)Main.instance.user).info("avh", (object)string.Empty);
            if (!(avh_object is string)) avh_object = RuntimeServices.Coerce(avh_object, typeof(string));
            string avh = (string)avh_object;
            // An "avh" value naming an item yields a suggested name: the item's localized "n" text
            // plus a number from 1111 up to 99999999.
            if (avh.IndexOf("item:") > -1)
            {
                Hashtable item = Items.getItem(avh);
                ((UIInput)(object)Name.GetComponent(typeof(UIInput))).value = RuntimeServices.op_Addition(Util.locale(item, "n"), UnityBuiltins.parseInt(UnityEngine.Random.RandomRange(1111, 99999999).ToString()).ToString());
            }
        }
    }

    public virtual void onClickBtnSave()
    {
        DisableSystemUI.DisableNavUI();
        string user_name = ((UIInput)(object)Name.GetComponent(typeof(UIInput))).value;
        // Only an exactly empty string counts as blank; whitespace-only names go on to the filter.
        if (user_name == string.Empty)
            Util.alert("Invalid Name", "The name cannot be left blank");
        else
        {
            string filtered_name = Util.filterFoulLang(user_name);
            // Any change made by the filter rejects the name, and the filtered text is put back
            // into the input for editing.
            if (filtered_name != user_name)
            {
                Util.alert("Invalid Name", "Some disallowed words or phrases were detected in the name you entered. Please try again with a different display name!");
                ((UIInput)(object)Name.GetComponent(typeof(UIInput))).text = filtered_name;
            }
            else
            {
                Hashtable fields = (Hashtable)new Boo.Lang.Hash();
                fields.Add((object)"n", (object)user_name);
                Hashtable _fields;
                _fields = fields;
                // The profile request goes out only after both local checks pass.
                IO.api("edit_profile/update_name", _fields, new HashtableCallable(onUpdateName), new Boo.Lang.Hash());
            }
        }
    }

    internal void onUpdateName(Hashtable response)
    {
        // Success closes the window; the error check below runs regardless.
        if (RuntimeServices.EqualityOperator(response[(object)"status"], (object)"s"))
            ((ClosableWindowCtrl)(object)gameObject.GetComponent(typeof(ClosableWindowCtrl))).close();
        if (RuntimeServices.ToBool(response[(object)"err"]))
        {
            Hashtable error_responses = (Hashtable)new Boo.Lang.Hash();
            error_responses.Add((object)"invn", (object)"Invalid name");
            error_responses.Add((object)"ns", (object)"You have entered the same name");
            error_responses.Add((object)"usne", (object)"There is another user with the same name");
            error_responses.Add((object)"blk", (object)"You are not allowed to change your name");
            Hashtable _error_responses = error_responses;
            // An "err" code outside these four maps to null, which is coerced and shown as the
            // alert text.
            object response_text = _error_responses[response[(object)"err"]];
            if (!(response_text is string)) response_text = RuntimeServices.Coerce(response_text, typeof(string));
            Util.alert("Error", (string)response_text);
        }
    }
}
