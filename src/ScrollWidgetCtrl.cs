/*
 * Base for widgets placed inside scroll windows. It stores the depth and options that the parent
 * pushes in. close and repositionParent reach upward to the nearest ScrollWindowCtrl or UITable.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class ScrollWidgetCtrl : MonoBehaviour
{
    [HideInInspector]
     public int depth;

     [HideInInspector]
     public Hashtable _options;

     public virtual void updateDepth(int depth)
     {
         this.depth = depth;
     }

     public virtual void setOptions(Hashtable options)
     {
         this._options = options;
     }

     public virtual void close()
     {
         // GetComponentInParent checks this object first and then its ancestors; with no
         // ScrollWindowCtrl found, _window is null.
         ScrollWindowCtrl _window = ((ScrollWindowCtrl) this.GetComponentInParent(typeof(ScrollWindowCtrl)));
         _window.close();
     }

     public virtual void repositionParent()
     {
         UITable _table = ((UITable) this.GetComponentInParent(typeof(UITable)));
         if (_table)
             _table.Reposition();
     }
}
