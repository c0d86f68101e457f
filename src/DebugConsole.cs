/// <summary>
/// Debug overlay with two boolean switches, "fps" and "console". Both default to true and are saved
/// under the "_dbst" LocalStore key. loadSettings swaps in any saved table and renders one checkbox
/// row per entry. Each row reports back through updateSettings, which saves the whole table and
/// shows or hides DebugRoot or ConsoleOut. LogMessage prepends lines to the ConsoleOut label.
/// </summary>
[System.Serializable]
public class DebugConsole : DebugConsoleC
{
    [System.NonSerialized]
    public static DebugConsole instance;

    public UnityEngine.GameObject DebugConsoleChkSettingItem;
    public UnityEngine.GameObject ConsoleOut;
    public UnityEngine.GameObject DebugRoot;
    public UnityEngine.GameObject DataList;

    private System.Collections.Hashtable settings;

    public DebugConsole()
    {
        settings = new Boo.Lang.Hash();
        settings["fps"] = true;
        settings["console"] = true;
    }

    // Use this for initialization
    public override void Awake()
    {
        DebugConsole.instance = this;
        loadSettings();
    }

    public override void Start()
    {
        loadSettings();
    }

    void loadSettings()
    {
        var saved_settings = LocalStore.getValue("_dbst");
        // A saved table replaces the defaults wholesale, so a key missing from it gets no row.
        if (saved_settings != null) settings = saved_settings;
        var items = new UnityScript.Lang.Array();
        foreach (System.Collections.DictionaryEntry entry in settings)
        {
            items.Add((new Boo.Lang.Hash {
                {"k", entry.Key},
                {"v", entry.Value}
            }));
        }

        DataList.SendMessage("renderItems",
            new Boo.Lang.Hash {
                {"items", items},
                {"componentType", DebugConsoleChkSettingItem}
            });
    }

    public override void updateSettings(string key, bool val)
    {
        settings[key] = val;
        LocalStore.setValue("_dbst", settings);

        switch (key)
        {
            case "fps": DebugRoot.SetActive(val); break;
            case "console": ConsoleOut.SetActive(val); break;
        }
    }

    public override void LogMessage(string msg)
    {
        string msgs = ((UILabel)ConsoleOut.GetComponent(typeof(UILabel))).text;
        msgs = msg + "\n" + msgs;
        // The newest message sits on top. Once the text passes 1024 characters it is cut to its
        // first 512, dropping the oldest lines; for example, 1030 characters become 512.
        if (msgs.Length > 1024)
            msgs = msgs.Substring(0, 512);
        ((UILabel) ConsoleOut.GetComponent(typeof(UILabel))).text = msgs;
    }
}
