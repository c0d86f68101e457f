/*
 * Runs a window for changing the user's display name. setOptions fills the input with the current
 * name and avatar, and when re_eval_name equals 1 and the avh info holds "item:", replaces the
 * name with the item's localized name plus a random number. Saving rejects blank names and names
 * the profanity filter alters, and otherwise posts the name to edit_profile/update_name.
 * onUpdateName closes the window on success and maps error codes to alert text.
 */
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

    public override void Awake()
    {
        base.Awake();
    }

    public override void setOptions(object options)
    {
        base.setOptions(options);
        object user_name = Main.instance.user.name();
        if (!(user_name is string)) user_name = RuntimeServices.Coerce(user_name, typeof(string));
        ((UIInput)Name.GetComponent(typeof(UIInput))).value = (string)user_name;
        AvatarThumb.setAvatar(Main.instance.user);
        // options must be a Hashtable; anything else makes the as cast null and the indexer throw.
        if (RuntimeServices.EqualityOperator((options as Hashtable)["re_eval_name"], 1))
        {
            object avh_object = Main.instance.user.info("avh", string.Empty);
            if (!(avh_object is string)) avh_object = RuntimeServices.Coerce(avh_object, typeof(string));
            string avh = (string)avh_object;
            if (avh.IndexOf("item:") > -1)
            {
                Hashtable item = Items.getItem(avh);
                ((UIInput)Name.GetComponent(typeof(UIInput))).value = Util.locale(item, "n") + UnityEngine.Random.RandomRange(1111, 99999999);
            }
        }
    }

    public virtual void onClickBtnSave()
    {
        DisableSystemUI.DisableNavUI();
        string user_name = ((UIInput)Name.GetComponent(typeof(UIInput))).value;
        if (user_name == string.Empty)
            Util.alert("Invalid Name", "The name cannot be left blank");
        else
        {
            string filtered_name = Util.filterFoulLang(user_name);
            // A changed result means the filter replaced something; the filtered text is put back
            // into the input for the user to edit.
            if (filtered_name != user_name)
            {
                Util.alert("Invalid Name", "Some disallowed words or phrases were detected in the name you entered. Please try again with a different display name!");
                ((UIInput)Name.GetComponent(typeof(UIInput))).text = filtered_name;
            }
            else
            {
                Hashtable fields = new Boo.Lang.Hash();
                fields.Add("n", user_name);
                IO.api("edit_profile/update_name", fields, new HashtableCallable(onUpdateName), new Boo.Lang.Hash());
            }
        }
    }

    internal void onUpdateName(Hashtable response)
    {
        if (RuntimeServices.EqualityOperator(response["status"], "s"))
            ((ClosableWindowCtrl)gameObject.GetComponent(typeof(ClosableWindowCtrl))).close();
        if (RuntimeServices.ToBool(response["err"]))
        {
            Hashtable error_responses = new Boo.Lang.Hash();
            error_responses.Add("invn", "Invalid name");
            error_responses.Add("ns", "You have entered the same name");
            error_responses.Add("usne", "There is another user with the same name");
            error_responses.Add("blk", "You are not allowed to change your name");
            // Looks up the error code; codes not in this table have no mapped text.
            object response_text = error_responses[response["err"]];
            if (!(response_text is string)) response_text = RuntimeServices.Coerce(response_text, typeof(string));
            Util.alert("Error", (string)response_text);
        }
    }
}
