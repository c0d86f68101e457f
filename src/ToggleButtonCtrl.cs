/// <summary>
/// Multi-state button whose labels and sprite names are slash-separated lists indexed by state.
/// Awake applies the inspector state, and toggle advances it, wrapping to 0 after the last label;
/// with "Off/On", state 1 goes to 0.
/// </summary>
[System.Serializable]
public class ToggleButtonCtrl : MonoEventDispatcher
{
    public UILabel Label;
    public UISprite Sprite;

    public int state;
    public string state_labels = "Off/On";
    public string state_sprites = "button-disabled/button-green";

    public override void Awake()
    {
        setState(state);
    }

    public virtual void toggle()
    {
        var new_state = state + 1;
        if (new_state >= state_labels.Split("/"[0]).Length) new_state = 0;
        setState(new_state);
    }

    public virtual void setState(int new_state)
    {
        state = new_state;
        if (Label)
            Label.text = state_labels.Split("/"[0])[new_state];
        if (Sprite)
            Sprite.spriteName = state_sprites.Split("/"[0])[new_state];
    }
}
