/// <summary>
/// Fills one help row from the hash under "item": the thumbnail URL comes from Util.getThumb, and
/// the text comes from the item's "d" locale entry.
/// </summary>
[System.Serializable]
public class ButtonHelpItemCtrl : ScrollWidgetCtrl
{
    public ThumbCtrl Thumb;

    public UILabel Description;

    public virtual void setData(System.Collections.Hashtable data)
    {
        var item = data["item"] as System.Collections.Hashtable;
        Thumb.setUrl(Util.getThumb(item));
        Description.text = Util.locale(item, "d");
    }
}
