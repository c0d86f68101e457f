using System;
using UnityEngine;

[Serializable]
public class NotificationPanelCtrl : MonoBehaviour
{
    public UILabel NotificationBar;

    public UISprite Icon;

    public UISprite Bg;

    /// <summary>
    /// Slide and fade time in seconds; the entrance uses half of it.
    /// </summary>
    private float anim_time;

    /// <summary>
    /// Seconds the banner stays visible before hiding; replaced by any positive duration passed to
    /// setMessage.
    /// </summary>
    private float delay;

    public NotificationPanelCtrl()
    {
        anim_time = 0.5f;
        delay = 3;
    }

    public virtual void Start()
    {
        updateDepth();
    }

    /// <summary>
    /// A null icon hides the icon sprite, stretches the background left and centres the text at x
    /// 0.
    /// </summary>
    public virtual void setMessage(string message, string icon, int duration)
    {
        if (duration > 0) delay = duration;
        if (icon != null)
            Icon.spriteName = icon;
        else
        {
            ((Component)Icon).gameObject.SetActive(false);
            ((UIRect)Bg).leftAnchor.absolute = -14;
            float position_x;
            Vector3 bar_position = ((Component)NotificationBar).gameObject.transform.localPosition;
            position_x = 0;
            bar_position.x = position_x;
            ((Component)NotificationBar).gameObject.transform.localPosition = bar_position;
        }
        NotificationBar.text = message;
        TweenAlpha tween1 = TweenAlpha.Begin(((Component)NotificationBar).gameObject, anim_time / 2f, (float)1);
        ((UITweener)tween1).method = UITweener.Method.EaseOut;
        tween1.from = 0;
        Vector3 local_pos = ((Component)NotificationBar).gameObject.transform.localPosition;
        Vector3 start_pos;
        start_pos = local_pos;
        // Entrance starts 20 units above the resting spot and slides down while fading in.
        start_pos.y = local_pos.y + 20;
        TweenPosition tween2 = TweenPosition.Begin(((Component)NotificationBar).gameObject, anim_time / 2f, local_pos);
        tween2.from = start_pos;
        ((UITweener)tween2).method = UITweener.Method.Linear;
        EventDelegate on_finished = new EventDelegate();
        on_finished.target = this;
        on_finished.methodName = "hideNotification";
        // Only the fade tween's finish triggers hiding, so both tweens must share the same length.
        EventDelegate.Set(((UITweener)tween1).onFinished, on_finished);
    }

    /// <summary>
    /// Holds for delay seconds, then fades out while rising 20 units, and destroys the banner when
    /// the fade ends.
    /// </summary>
    private void hideNotification()
    {
        TweenAlpha tween1 = TweenAlpha.Begin(((Component)NotificationBar).gameObject, anim_time, (float)0);
        ((UITweener)tween1).method = UITweener.Method.EaseOut;
        ((UITweener)tween1).delay = delay;
        tween1.from = 1;
        Vector3 local_pos = ((Component)NotificationBar).gameObject.transform.localPosition;
        Vector3 end_pos;
        end_pos = local_pos;
        end_pos.y = local_pos.y + 20;
        TweenPosition tween2 = TweenPosition.Begin(((Component)NotificationBar).gameObject, anim_time, end_pos);
        tween2.from = local_pos;
        ((UITweener)tween2).delay = delay;
        ((UITweener)tween2).method = UITweener.Method.Linear;
        EventDelegate on_finished = new EventDelegate();
        on_finished.target = this;
        on_finished.methodName = "removeNotification";
        EventDelegate.Set(((UITweener)tween1).onFinished, on_finished);
    }

    private void removeNotification()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Places the panel 10 above the depth claimed from the window manager so it draws over open
    /// windows.
    /// </summary>
    public virtual void updateDepth()
    {
        ((UIPanel)(object)gameObject.GetComponent(typeof(UIPanel))).depth = WindowManager.instance.claimDepth() + 10;
    }
}
