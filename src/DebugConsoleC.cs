/// <summary>
/// The C# base of the DebugConsole script, whose members DebugConsole overrides.
/// </summary>
[System.Serializable]
public class DebugConsoleC : UnityEngine.MonoBehaviour
{
    public virtual void Awake()
    {
    }

    public virtual void Start()
    {
    }

    public virtual void updateSettings(string key, bool val)
    {
    }

    public virtual void LogMessage(string msg)
    {
    }
}
