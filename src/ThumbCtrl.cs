/// <summary>
/// Loads an image by URL through Assets.get_texture and shows it on this object's UITexture. With
/// an empty atlas_name the texture is assigned directly. Otherwise the texture is kept in
/// _textureObj, the component listens for the atlas manager's "ON_ATLAS_UPDATE" event, and it takes
/// its material and UV rectangle from the atlas, redoing that when the matching atlas and key
/// change. setAvatar chooses a URL before calling setUrl.
/// </summary>
[System.Serializable]
public class ThumbCtrl : MonoEventDispatcher
{
    public string atlas_name = string.Empty;

    private UnityEngine.Texture2D _textureObj;

    public virtual void setUrl(string url)
    {
        // An empty URL leaves the current texture unchanged.
        if (url == string.Empty) return;
        Assets.get_texture(url
            , new CallableAction<object>((response) =>
            {
                var texture = ((UnityEngine.Texture2D)response);
                // The callback may run after this object is destroyed; Unity's overloaded == null
                // check then returns before any component is touched.
                if (this == null) return;

                if (atlas_name == string.Empty)
                {
                    ((UITexture)gameObject.GetComponent(typeof(UITexture))).mainTexture = texture;
                }
                else
                {
                    _textureObj = texture;
                    // listen to texture atlas updates
                    Main.instance.atlasManager.addEventListener("ON_ATLAS_UPDATE"
                        , new CallableAction<System.Collections.Hashtable>(this.onAtlasUpdate));
                    setTextureFromAtlas();
                }
            })
        );
    }

    private void setTextureFromAtlas()
    {
        // The returned table's "material" and optional "uv" entries are applied. Without
        // "material" the UITexture is left as it is; without "uv" the rect becomes zero-sized.
        var texture = Main.instance.atlasManager.getTextureFromAtlas(atlas_name, _textureObj);
        if (gameObject)
        {
            if (!(Boo.Lang.Runtime.RuntimeServices.EqualityOperator(texture["material"], null)))
            {
                var uiTexture = (UITexture)gameObject.GetComponent(typeof(UITexture));
                var texture_material_raw = texture["material"];
                if (!(texture_material_raw is UnityEngine.Material))
                    texture_material_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(texture_material_raw,
                        typeof(UnityEngine.Material));
                uiTexture.material = (UnityEngine.Material)texture_material_raw;
                if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(texture["uv"], null))
                {
                    ((UITexture)gameObject.GetComponent(typeof(UITexture))).uvRect =
                        (UnityEngine.Rect)texture["uv"];
                }
                else
                {
                    ((UITexture)gameObject.GetComponent(typeof(UITexture))).uvRect =
                        new UnityEngine.Rect(0, 0, 0, 0);
                }
            }
        }
    }

    private void onAtlasUpdate(System.Collections.Hashtable _event)
    {
        var event_params = _event["params"] as System.Collections.Hashtable;
        var updated_atlas_name = event_params["atlas_name"] as string;
        var atlas_key = event_params["atlas_key"] as string;
        // Reacts only when this thumb uses an atlas, the event names that atlas, and a texture has
        // been loaded. The key check below then limits the refresh to the atlas key of this
        // thumb's own texture.
        if (atlas_name != string.Empty && atlas_name == updated_atlas_name && _textureObj)
        {
            if (Main.instance.atlasManager.getTextureAtlasKey(_textureObj) == atlas_key)
            {
                this.setTextureFromAtlas();
            }
        }
    }

    public virtual void setAvatar(UserBase user)
    {
        string avatar = null;
        var avh_raw = user.info("avh", string.Empty);
        if (!(avh_raw is string)) avh_raw = Boo.Lang.Runtime.RuntimeServices.Coerce(avh_raw, typeof(string));
        var user_avh = (string)avh_raw;
        // An empty "avh" leaves avatar null and falls back to the "DEFAULT_AVATAR" image; a null
        // result from Util.getAvatar does the same.
        if (user_avh != string.Empty)
        {
            avatar = Util.getAvatar(user_avh);
        }

        if (avatar == null)
        {
            var confImage = Util.getImageConf("DEFAULT_AVATAR");
            avatar = Util.getThumb(confImage);
        }

        setUrl(avatar);
    }

    public virtual void OnDestroy()
    {
        if (Main.instance)
            Main.instance.atlasManager.removeEventListener("ON_ATLAS_UPDATE", new CallableAction<System.Collections.Hashtable>(this.onAtlasUpdate));
    }
}
