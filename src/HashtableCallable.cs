/*
 * Wraps an Action<Hashtable> as a Boo ICallable so it can serve as a response callback.
 */
using System;
using System.Collections;
using Boo.Lang;

public sealed class HashtableCallable : ICallable
{
    private readonly Action<Hashtable> callback;

    public HashtableCallable(Action<Hashtable> callback)
    {
        this.callback = callback;
    }

    public object Call(object[] args)
    {
        // Missing or empty args yield null; a non-Hashtable first argument throws.
        Hashtable response = (args != null && args.Length > 0) ? (Hashtable)args[0] : null;
        callback(response);
        return null;
    }
}
