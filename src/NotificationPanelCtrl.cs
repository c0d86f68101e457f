/*
 * Shows a transient notification bar. setMessage sets the text and icon, fades the bar in while
 * sliding it down 20 units over half of anim_time, and when that finishes calls hideNotification.
 * hideNotification fades the bar out while sliding it up 20 units over anim_time after the delay,
 * then removeNotification destroys the panel's GameObject. Start places the panel above the window
 * stack by claiming a depth.
 */
using System;
using UnityEngine;

[Serializable]
public class NotificationPanelCtrl : MonoBehaviour
{
    public UILabel NotificationBar;

    public UISprite Icon;

    public UISprite Bg;

    private float anim_time = 0.5f;

    /// <summary>
    /// Seconds the bar stays visible before hiding; setMessage replaces it with any positive
    /// duration.
    /// </summary>
    private float delay = 3;

    public virtual void Start()
    {
        updateDepth();
    }

    public virtual void setMessage(string message, string icon, int duration)
    {
        if (duration > 0) delay = duration;
        if (icon != null)
            Icon.spriteName = icon;
        else
        {
            Icon.gameObject.SetActive(false);
            // Without an icon, the background's left anchor moves to -14 and the bar is set to x 0
            // to fill the gap.
            Bg.leftAnchor.absolute = -14;
            Vector3 bar_position = NotificationBar.gameObject.transform.localPosition;
            bar_position.x = 0;
            NotificationBar.gameObject.transform.localPosition = bar_position;
        }
        NotificationBar.text = message;
        TweenAlpha alphaTween = TweenAlpha.Begin(NotificationBar.gameObject, anim_time / 2f, 1f);
        alphaTween.method = UITweener.Method.EaseOut;
        alphaTween.from = 0;
        Vector3 local_pos = NotificationBar.gameObject.transform.localPosition;
        Vector3 start_pos = local_pos;
        start_pos.y = local_pos.y + 20;
        TweenPosition positionTween = TweenPosition.Begin(NotificationBar.gameObject, anim_time / 2f, local_pos);
        positionTween.from = start_pos;
        positionTween.method = UITweener.Method.Linear;
        EventDelegate on_finished = new EventDelegate();
        on_finished.target = this;
        // NGUI invokes the callback by method name, so renaming hideNotification breaks the chain;
        // Set replaces earlier onFinished handlers.
        on_finished.methodName = "hideNotification";
        EventDelegate.Set(alphaTween.onFinished, on_finished);
    }

    private void hideNotification()
    {
        TweenAlpha alphaTween = TweenAlpha.Begin(NotificationBar.gameObject, anim_time, 0f);
        alphaTween.method = UITweener.Method.EaseOut;
        // With anim_time 0.5 and delay 3, the bar fades out from 3 s to 3.5 s after the fade-in
        // ends.
        alphaTween.delay = delay;
        alphaTween.from = 1;
        Vector3 local_pos = NotificationBar.gameObject.transform.localPosition;
        Vector3 end_pos = local_pos;
        end_pos.y = local_pos.y + 20;
        TweenPosition positionTween = TweenPosition.Begin(NotificationBar.gameObject, anim_time, end_pos);
        positionTween.from = local_pos;
        positionTween.delay = delay;
        positionTween.method = UITweener.Method.Linear;
        EventDelegate on_finished = new EventDelegate();
        on_finished.target = this;
        on_finished.methodName = "removeNotification";
        EventDelegate.Set(alphaTween.onFinished, on_finished);
    }

    private void removeNotification()
    {
        Destroy(gameObject);
    }

    public virtual void updateDepth()
    {
        ((UIPanel)gameObject.GetComponent(typeof(UIPanel))).depth = WindowManager.instance.claimDepth() + 10;
    }
}
