/// <summary>
/// Fills one poker-hand row. The label joins the item's "C"/"o" value and its "n" locale name, for
/// example "3. " followed by the name. Each entry of the item's "LEN"/"hc" table then sets one card
/// thumbnail.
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
        Name.text = (item["C"] as System.Collections.Hashtable)["o"] + ". " + Util.locale(item, "n");
        var len_hc_raw = (item["LEN"] as System.Collections.Hashtable)["hc"];
        if (!(len_hc_raw is System.Collections.Hashtable)) len_hc_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(len_hc_raw, typeof(System.Collections.Hashtable));
        var hand_cards = (System.Collections.Hashtable)len_hc_raw;
        // Each key of "hc" is an item id given to Items.getItem. Its value picks the child of
        // Cards named "Card" plus that value, so 2 targets "Card2". A missing child makes Find
        // return null, and the .gameObject access then throws.
        var card_ids = new UnityScript.Lang.Array((System.Collections.IEnumerable)hand_cards.Keys);
        for (int i = 0; i < card_ids.length; i++)
        {
            var card_name = "Card" + hand_cards[card_ids[i]];
            var card = Cards.transform.Find(card_name).gameObject;
            var cardKey_raw = card_ids[i];
            if (!(cardKey_raw is string)) cardKey_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(cardKey_raw, typeof(string));
            var card_item = Items.getItem((string)cardKey_raw);
            ((ThumbCtrl)card.GetComponent(typeof(ThumbCtrl))).setUrl(Util.getThumb(card_item));
        }
    }
}
