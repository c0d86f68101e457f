/// <summary>
/// Poker hand row: "o. name" plus a card thumbnail for each entry in LEN.hc.
/// </summary>
[System.Serializable]
public class PokerHandItemCtrl : ScrollWidgetCtrl
{
    public UILabel Name;

    public UnityEngine.GameObject Cards;

    private System.Collections.Hashtable _data;

    public virtual void setData(object data)
    {
        _data = data as System.Collections.Hashtable;
        var item = _data["item"] as System.Collections.Hashtable;
        // For o = 3 the name reads as "3. " followed by the localized name.
        Name.text = (item["C"] as System.Collections.Hashtable)["o"] + ". " + Util.locale(item, "n");
        var len_hc_raw = (item["LEN"] as System.Collections.Hashtable)["hc"];
        if (!(len_hc_raw is System.Collections.Hashtable)) len_hc_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(len_hc_raw, typeof(System.Collections.Hashtable));
        var item_LEN_hc_roller = (System.Collections.Hashtable)len_hc_raw;
        var item_LEN_hc = new UnityScript.Lang.Array((System.Collections.IEnumerable)item_LEN_hc_roller.Keys);
        for (int i = 0; i < item_LEN_hc.length; i++)
        {
            // Each hc key is an item id and its value picks the child "Card" + value; a missing
            // child throws.
            var card_name = "Card" + item_LEN_hc_roller[item_LEN_hc[i]];
            var Cards_transform_gmObj = ((UnityEngine.Component)Cards.transform.Find(card_name)).gameObject;
            var cardKey_raw = item_LEN_hc[i];
            if (!(cardKey_raw is string)) cardKey_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(cardKey_raw, typeof(string));
            var item_LEN_hc_item = Items.getItem((string)cardKey_raw);
            ((ThumbCtrl)Cards_transform_gmObj.GetComponent(typeof(ThumbCtrl))).setUrl(Util.getThumb(item_LEN_hc_item));
        }
    }
}
