/// <summary>
/// Fills one FAQ row from the hash under "item", putting its "n" locale entry in Name and its "d"
/// entry in Description.
/// </summary>
[System.Serializable]
public class FAQItemCtrl : ScrollWidgetCtrl
{
    public UILabel Name;
    public UILabel Description;

    public virtual void setData(System.Collections.Hashtable data)
    {
        var item = data["item"] as System.Collections.Hashtable;
        Name.text = Util.locale(item, "n");
        Description.text = Util.locale(item, "d");
    }
}
