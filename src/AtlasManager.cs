/*
 * Groups Unity textures into shared atlas textures, returns each texture's atlas material and UV
 * rectangle, and preloads item artwork into these atlases. getTextureFromAtlas is the entry point:
 * it finds or creates an atlas key of the form "name:index", records the texture under that key
 * and schedules packTextures through Util.lazyExec. packTextures repacks all textures of one atlas
 * and stores their UV rects. When a texture comes out scaled too small, it evicts the widest
 * texture, and handleTextureOverflow sends that texture back through getTextureFromAtlas to
 * another index. The methods share state in Hashtables keyed by atlas key, by atlas name, or by
 * the string form of a texture's GetHashCode. The preload methods turn item data into image URLs,
 * load them one after another through Assets.get_texture, then add each texture to its named
 * atlas.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class AtlasManager : EventDispatcher
{
    /// <summary>
    /// Filled with every atlas texture created so far, and only when __Config.MODE is "local".
    /// </summary>
    public Texture2D[] view_atlases;

    /// <summary>
    /// Template material that _createFetchMaterial clones once per atlas key, setting the atlas as
    /// the clone's main texture.
    /// </summary>
    public Material AtlasMaterial;

    /// <summary>
    /// Maps an atlas key ("name:index") to the atlas Texture2D that PackTextures writes into.
    /// </summary>
    private Hashtable _atlas_instances;

    /// <summary>
    /// Maps an atlas key to a Hashtable of texture key to Texture2D; packTextures repacks this set,
    /// and findSuitableAtlasKeyForTexture sums its areas in the fit test.
    /// </summary>
    private Hashtable _texture_instances;

    /// <summary>
    /// Maps a texture key to the normalized Rect that a pack gave it.
    /// </summary>
    private Hashtable _texture_uvs;

    private Hashtable _materialCache;

    /// <summary>
    /// Maps a texture key to its assigned atlas key; handleTextureOverflow removes the entry so the
    /// texture is placed afresh.
    /// </summary>
    private Hashtable _texture_to_atlas_key;

    /// <summary>
    /// Maps an atlas name to its highest index in use; keys for that name run from name:0 to
    /// name:counter.
    /// </summary>
    private Hashtable _atlas_counter;

    /// <summary>
    /// Maps a texture key to a Hashtable of atlas keys (value 1) that the texture was evicted from,
    /// so the search skips those atlases.
    /// </summary>
    private Hashtable _texture_left_atlases;

    /// <summary>
    /// Counts packTextures calls and appears only in the log line.
    /// </summary>
    private int _packTextures_counter;

    /// <summary>
    /// Edge length in pixels used as the PackTextures size limit and in the capacity and scale
    /// formulas.
    /// </summary>
    [NonSerialized]
    private static int MAX_ATLAS_SIZE = 2048;

    /// <summary>
    /// Creates every table up front, so a lookup of a missing key yields null, which the methods
    /// test for.
    /// </summary>
    public AtlasManager()
    {
        this._atlas_instances = new Hashtable();
        this._texture_instances = new Hashtable();
        this._texture_uvs = new Hashtable();
        this._materialCache = new Hashtable();
        this._texture_to_atlas_key = new Hashtable();
        this._atlas_counter = new Hashtable();
        this._texture_left_atlases = new Hashtable();
    }

    /// <summary>
    /// Returns a Hash with atlas_key, material and uv, or an empty Hash when the texture is null or
    /// destroyed (Unity's implicit bool). A texture already mapped keeps its atlas; otherwise
    /// findSuitableAtlasKeyForTexture picks one. The uv entry is whatever packTextures last stored
    /// for this texture, so it stays null until a pack has reached it.
    /// </summary>
    public virtual Hashtable getTextureFromAtlas(string atlas_name, Texture2D texture)
    {
        if (!texture)
        {
            return new Boo.Lang.Hash();
        }
        string textureKey = texture.GetHashCode().ToString();
        string atlasKey = null;
        if (!RuntimeServices.EqualityOperator(this._texture_to_atlas_key[textureKey], null))
        {
            object storedKey = this._texture_to_atlas_key[textureKey];
            if (!(storedKey is string))
            {
                storedKey = RuntimeServices.Coerce(storedKey, typeof(string));
            }
            atlasKey = (string)storedKey;
        }
        else
        {
            atlasKey = this.findSuitableAtlasKeyForTexture(atlas_name, texture);
        }
        Texture2D atlas = null;
        // First use of this key. The atlas starts as a 1x1 placeholder that PackTextures resizes,
        // and its empty table must exist before addTextureToAtlas writes into it.
        if (RuntimeServices.EqualityOperator(this._atlas_instances[atlasKey], null))
        {
            atlas = new Texture2D(1, 1);
            atlas.anisoLevel = 10;
            atlas.mipMapBias = -0.5f;
            atlas.filterMode = FilterMode.Bilinear;
            atlas.wrapMode = TextureWrapMode.Clamp;
            atlas.name = atlasKey;
            this._atlas_instances[atlasKey] = atlas;
            this._texture_instances[atlasKey] = new Hashtable();
            this.populateAtlasViewArray();
        }
        object atlasObj = this._atlas_instances[atlasKey];
        if (!(atlasObj is Texture2D))
        {
            atlasObj = RuntimeServices.Coerce(atlasObj, typeof(Texture2D));
        }
        atlas = (Texture2D)atlasObj;
        object texturesObj = this._texture_instances[atlasKey];
        if (!(texturesObj is Hashtable))
        {
            texturesObj = RuntimeServices.Coerce(texturesObj, typeof(Hashtable));
        }
        Hashtable textures = (Hashtable)texturesObj;
        // Only a texture not yet in this atlas is added, so repeated calls for the same texture
        // schedule no extra pack.
        if (!RuntimeServices.ToBool(textures[textureKey]))
        {
            this.addTextureToAtlas(atlasKey, texture);
        }
        Hashtable result = new Boo.Lang.Hash();
        result.Add("atlas_key", atlasKey);
        result.Add("material", this._createFetchMaterial(atlasKey, atlas));
        result.Add("uv", this._texture_uvs[textureKey]);
        return result;
    }

    /// <summary>
    /// Scans name:0 through name:counter and returns the first atlas, other than one this texture
    /// left, whose packed area plus this texture, multiplied by the compression ratio, stays below
    /// 95% of a 2048x2048 atlas. If none fits, it raises the counter and returns the next index,
    /// which getTextureFromAtlas then creates. Example with ratio 0.75: the limit is 4194304 * 0.95
    /// = 3984588.8, and 4000000 used plus a 1024x1024 texture gives 5048576 * 0.75 = 3786432, so
    /// the texture fits.
    /// </summary>
    private string findSuitableAtlasKeyForTexture(string atlas_name, Texture2D texture)
    {
        if (RuntimeServices.EqualityOperator(this._atlas_counter[atlas_name], null))
        {
            // A new atlas name starts at index 0, so on first use the loop checks name:0.
            this._atlas_counter[atlas_name] = 0;
        }
        string textureKey = texture.GetHashCode().ToString();
        int capacity = AtlasManager.MAX_ATLAS_SIZE * AtlasManager.MAX_ATLAS_SIZE;
        float compressionRatio = this.getAllowedCompressionRatio();
        int textureArea = texture.width * texture.height;
        int atlasCount = RuntimeServices.UnboxInt32(this._atlas_counter[atlas_name]);
        for (int atlasIndex = 0; atlasIndex <= atlasCount; atlasIndex++)
        {
            string candidateKey = atlas_name + ":" + atlasIndex;
            // Skipping atlases this texture was evicted from keeps it from returning to an atlas
            // where it already overflowed.
            if (!RuntimeServices.EqualityOperator(this._texture_left_atlases[textureKey], null) && RuntimeServices.EqualityOperator((this._texture_left_atlases[textureKey] as Hashtable)[candidateKey], 1))
            {
                continue;
            }
            object texturesObj = this._texture_instances[candidateKey];
            if (!(texturesObj is Hashtable))
            {
                texturesObj = RuntimeServices.Coerce(texturesObj, typeof(Hashtable));
            }
            Hashtable textures = (Hashtable)texturesObj;
            int usedArea = 0;
            IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(textures);
            while (enumerator.MoveNext())
            {
                DictionaryEntry entry = (DictionaryEntry)enumerator.Current;
                object value = entry.Value;
                if (!(value is Texture2D))
                {
                    value = RuntimeServices.Coerce(value, typeof(Texture2D));
                }
                Texture2D packed = (Texture2D)value;
                UnityRuntimeServices.Update(enumerator, entry);
                // Sums the full source sizes, not the scaled sizes the textures got in the atlas.
                usedArea += packed.width * packed.height;
            }
            if (!((usedArea + textureArea) * compressionRatio >= capacity * 0.95f))
            {
                return candidateKey;
            }
        }
        this._atlas_counter[atlas_name] = atlasCount + 1;
        return atlas_name + ":" + (atlasCount + 1);
    }

    /// <summary>
    /// Puts the texture in the atlas's table and maps it to the atlas key. It then asks
    /// Util.lazyExec to run packTextures for that atlas after 0.1 seconds, under the name
    /// "pack_texture_" plus the key. The pack reads the table when it runs, so it covers every
    /// texture added by then.
    /// </summary>
    private void addTextureToAtlas(string atlas_key, Texture2D texture)
    {
        string textureKey = texture.GetHashCode().ToString();
        object texturesObj = this._texture_instances[atlas_key];
        if (!(texturesObj is Hashtable))
        {
            texturesObj = RuntimeServices.Coerce(texturesObj, typeof(Hashtable));
        }
        Hashtable textures = (Hashtable)texturesObj;
        textures[textureKey] = texture;
        this._texture_to_atlas_key[textureKey] = atlas_key;
        Util.lazyExec("pack_texture_" + atlas_key, 0.1f, new CallableFunc(args =>
        {
            this.packTextures(atlas_key);
            return null;
        }), null);
    }

    /// <summary>
    /// Rebuilds the array from all atlases each time; in any other mode the array is left as it
    /// was.
    /// </summary>
    private void populateAtlasViewArray()
    {
        if (__Config.MODE == "local")
        {
            UnityScript.Lang.Array atlases = new UnityScript.Lang.Array();
            IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(this._atlas_instances);
            while (enumerator.MoveNext())
            {
                DictionaryEntry entry = (DictionaryEntry)enumerator.Current;
                atlases.Add(entry.Value);
                UnityRuntimeServices.Update(enumerator, entry);
            }
            this.view_atlases = atlases.ToBuiltin(typeof(Texture2D)) as Texture2D[];
        }
    }

    /// <summary>
    /// Returns the key that addTextureToAtlas recorded for the texture; handleTextureOverflow
    /// removes that key while moving the texture.
    /// </summary>
    public virtual string getTextureAtlasKey(Texture2D texture)
    {
        string textureKey = texture.GetHashCode().ToString();
        object atlasKey = this._texture_to_atlas_key[textureKey];
        if (!(atlasKey is string))
        {
            atlasKey = RuntimeServices.Coerce(atlasKey, typeof(string));
        }
        return (string)atlasKey;
    }

    /// <summary>
    /// Divides the screen height by 1024 and caps the result at 1: a height of 768 gives 0.75, and
    /// 1440 gives 1. A smaller ratio lets an atlas take more source area and tolerate more
    /// shrinking in packTextures.
    /// </summary>
    private float getAllowedCompressionRatio()
    {
        float ratio = Screen.height * 1f / 1024f;
        if (!(ratio <= 1f))
        {
            ratio = 1f;
        }
        return ratio;
    }

    /// <summary>
    /// Repacks all textures of one atlas into its texture, sorted by width in ascending order.
    /// Padding is 2 pixels unless the atlas holds a single texture. It stores UVs until the first
    /// texture that overflows, then either evicts a texture or finalizes the atlas.
    /// </summary>
    private void packTextures(string atlas_key)
    {
        this._packTextures_counter++;
        object texturesObj = this._texture_instances[atlas_key];
        if (!(texturesObj is Hashtable))
        {
            texturesObj = RuntimeServices.Coerce(texturesObj, typeof(Hashtable));
        }
        Hashtable textures = (Hashtable)texturesObj;
        object atlasObj = this._atlas_instances[atlas_key];
        if (!(atlasObj is Texture2D))
        {
            atlasObj = RuntimeServices.Coerce(atlasObj, typeof(Texture2D));
        }
        Texture2D atlas = (Texture2D)atlasObj;
        // An empty table leaves the atlas untouched.
        if (textures.Count == 0)
        {
            return;
        }
        Debug.Log("packTextures: " + atlas_key + ", textures: " + textures.Count + ", attempt:" + this._packTextures_counter);
        Texture2D[] sortedTextures = new Texture2D[textures.Count];
        int index = 0;
        IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(textures);
        while (enumerator.MoveNext())
        {
            DictionaryEntry entry = (DictionaryEntry)enumerator.Current;
            object value = entry.Value;
            if (!(value is Texture2D))
            {
                value = RuntimeServices.Coerce(value, typeof(Texture2D));
            }
            sortedTextures[index] = (Texture2D)value;
            UnityRuntimeServices.Update(enumerator, entry);
            index++;
        }
        // After the sort the widest texture is last, and that is the one evicted on overflow.
        System.Array.Sort<Texture2D>(sortedTextures, new Comparison<Texture2D>(this.fn_textureSortBySize));
        Texture2D texture = null;
        string textureKey = null;
        float compressionRatio = this.getAllowedCompressionRatio();
        bool overflow = false;
        float scale = -1f;
        // PackTextures overwrites the atlas and returns one normalized Rect per input texture in
        // input order, which is why the loop shares index i across both arrays.
        Rect[] rects = atlas.PackTextures(sortedTextures, sortedTextures.Length != 1 ? 2 : 0, AtlasManager.MAX_ATLAS_SIZE);
        for (int i = 0; i < rects.Length; i++)
        {
            texture = sortedTextures[i];
            textureKey = texture.GetHashCode().ToString();
            // Turns the rect width into pixels of a 2048 atlas and divides by the texture width
            // times the ratio; a result below 1 is an overflow. Example with ratio 0.75 and width
            // 512: a rect width of 0.125 gives 256 / 384 = 0.67, an overflow, while 0.1875 gives
            // exactly 1.
            scale = rects[i].width * AtlasManager.MAX_ATLAS_SIZE / (texture.width * compressionRatio);
            if (!(scale >= 1f))
            {
                overflow = true;
                break;
            }
            this._texture_uvs[textureKey] = rects[i];
        }
        string atlasName = atlas_key.Split(':')[0];
        // With several textures, the widest is removed and marked as having left this atlas. This
        // atlas is rescheduled for repacking without it, and handleTextureOverflow places the
        // texture elsewhere. A lone texture that overflows takes the else branch and stays.
        if (sortedTextures.Length > 1 && overflow)
        {
            texture = sortedTextures[sortedTextures.Length - 1];
            textureKey = texture.GetHashCode().ToString();
            textures.Remove(textureKey);
            if (RuntimeServices.EqualityOperator(this._texture_left_atlases[textureKey], null))
            {
                this._texture_left_atlases[textureKey] = new Hashtable();
            }
            (this._texture_left_atlases[textureKey] as Hashtable)[atlas_key] = 1;
            Util.lazyExec("pack_texture_" + atlas_key, 0.1f, new CallableFunc(args =>
            {
                this.packTextures(atlas_key);
                return null;
            }), null);
            this.handleTextureOverflow(atlas_key, texture);
        }
        else
        {
            // Only a pack without eviction compresses the atlas and fires ON_ATLAS_UPDATE, with
            // the name taken before the colon and the full key.
            atlas.Compress(true);
            this.fireEvent("ON_ATLAS_UPDATE", new Boo.Lang.Hash
            {
                {
                    "atlas_name",
                    atlasName
                },
                {
                    "atlas_key",
                    atlas_key
                }
            });
        }
    }

    /// <summary>
    /// Orders by width alone and ignores height; equal widths compare as 0, so Array.Sort does not
    /// fix their relative order.
    /// </summary>
    private int fn_textureSortBySize(Texture2D a, Texture2D b)
    {
        if (a.width > b.width)
        {
            return 1;
        }
        if (a.width < b.width)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Splits the key at ':' into name and index and drops the texture's atlas mapping so that
    /// getTextureFromAtlas searches again. When the full atlas has the highest index, the counter
    /// is raised to index + 1, so the search has a slot past it. Example: "avatar:2" with counter 2
    /// sets the counter to 3, and the search tries avatar:0, avatar:1 and avatar:3, skipping
    /// avatar:2.
    /// </summary>
    private void handleTextureOverflow(string atlas_key, Texture2D texture)
    {
        UnityScript.Lang.Array keyParts = atlas_key.Split(':');
        object namePart = keyParts[0];
        if (!(namePart is string))
        {
            namePart = RuntimeServices.Coerce(namePart, typeof(string));
        }
        string atlasName = (string)namePart;
        int atlasIndex = UnityBuiltins.parseInt(keyParts[1].ToString());
        string textureKey = texture.GetHashCode().ToString();
        this._texture_to_atlas_key.Remove(textureKey);
        int atlasCount = RuntimeServices.UnboxInt32(this._atlas_counter[atlasName]);
        if (atlasIndex >= atlasCount)
        {
            this._atlas_counter[atlasName] = atlasIndex + 1;
        }
        this.getTextureFromAtlas(atlasName, texture);
    }

    /// <summary>
    /// Returns the material cached under the key, or clones AtlasMaterial, names it after the key
    /// and sets the atlas as its main texture. PackTextures repacks that same Texture2D in place,
    /// so the cached material keeps showing the current atlas.
    /// </summary>
    private Material _createFetchMaterial(string matKey, Texture2D texture)
    {
        Material material;
        if (RuntimeServices.ToBool(this._materialCache[matKey]))
        {
            material = this._materialCache[matKey] as Material;
        }
        else
        {
            Material created = UnityEngine.Object.Instantiate<Material>(this.AtlasMaterial);
            created.name = matKey;
            created.mainTexture = texture;
            this._materialCache[matKey] = created;
            material = this._materialCache[matKey] as Material;
        }
        return material;
    }

    /// <summary>
    /// Loads the CARDS and CASINO_CHIPS groups into "cards_n_chips" first. The second step, which
    /// loads USER_AVATAR into "avatar", starts from the first step's callback, and callback runs
    /// only after that. Both calls go through Main.instance.atlasManager, and callback must be
    /// non-null because it is called without a check.
    /// </summary>
    public virtual void preloadMiscAtlases(ICallable callback)
    {
        Main.instance.atlasManager.preloadAtlasGroupOrItem(new Boo.Lang.Hash
        {
            {
                "group_names",
                new UnityScript.Lang.Array((IEnumerable)new string[] {"CARDS", "CASINO_CHIPS"})
            },
            {
                "atlas_name",
                "cards_n_chips"
            }
        }, new CallableFunc(args =>
        {
            Main.instance.atlasManager.preloadAtlasGroupOrItem(new Boo.Lang.Hash
            {
                {
                    "group_names",
                    new UnityScript.Lang.Array((IEnumerable)new string[] {"USER_AVATAR"})
                },
                {
                    "atlas_name",
                    "avatar"
                }
            }, new CallableFunc(innerArgs => callback.Call(new object[0])));
            return null;
        }));
    }

    /// <summary>
    /// Builds an item list, turns the items' image fields into sprite entries of atlas name and
    /// URL, and hands these entries to preloadSpritesToAtlases starting at index 0. With
    /// group_names, each group's items are concatenated in order; otherwise item_id is used.
    /// </summary>
    public virtual void preloadAtlasGroupOrItem(Hashtable @params, ICallable callback)
    {
        UnityScript.Lang.Array sprites = new UnityScript.Lang.Array();
        UnityScript.Lang.Array items = new UnityScript.Lang.Array();
        string atlasName = null;
        if (!RuntimeServices.EqualityOperator(@params["group_names"], null))
        {
            object groupNamesObj = @params["group_names"];
            if (!(groupNamesObj is UnityScript.Lang.Array))
            {
                groupNamesObj = RuntimeServices.Coerce(groupNamesObj, typeof(UnityScript.Lang.Array));
            }
            UnityScript.Lang.Array groupNames = (UnityScript.Lang.Array)groupNamesObj;
            IEnumerator groupEnumerator = UnityRuntimeServices.GetEnumerator(groupNames);
            while (groupEnumerator.MoveNext())
            {
                object groupNameObj = groupEnumerator.Current;
                if (!(groupNameObj is string))
                {
                    groupNameObj = RuntimeServices.Coerce(groupNameObj, typeof(string));
                }
                string groupName = (string)groupNameObj;
                object groupObj = Items.getGroup(groupName);
                if (!(groupObj is Hashtable))
                {
                    groupObj = RuntimeServices.Coerce(groupObj, typeof(Hashtable));
                }
                Hashtable group = (Hashtable)groupObj;
                UnityRuntimeServices.Update(groupEnumerator, groupName);
                object groupItems = group["items"];
                if (!(groupItems is ICollection))
                {
                    groupItems = RuntimeServices.Coerce(groupItems, typeof(ICollection));
                }
                items = items.Concat((ICollection)groupItems, new object[0]);
            }
        }
        else
        {
            object itemIdObj = @params["item_id"];
            if (!(itemIdObj is string))
            {
                itemIdObj = RuntimeServices.Coerce(itemIdObj, typeof(string));
            }
            Hashtable item = Items.getItem((string)itemIdObj);
            // When is_city is 1, the city item itself is not loaded; instead the items named in
            // its C.bg, C.sci and C.tbl tables are loaded.
            if (RuntimeServices.EqualityOperator(@params["is_city"], 1))
            {
                foreach (string section in new string[] {"bg", "sci", "tbl"})
                {
                    object sectionObj = (item["C"] as Hashtable)[section];
                    if (!(sectionObj is Hashtable))
                    {
                        sectionObj = RuntimeServices.Coerce(sectionObj, typeof(Hashtable));
                    }
                    Hashtable sectionItems = (Hashtable)sectionObj;
                    IEnumerator sectionEnumerator = UnityRuntimeServices.GetEnumerator(sectionItems);
                    while (sectionEnumerator.MoveNext())
                    {
                        DictionaryEntry entry = (DictionaryEntry)sectionEnumerator.Current;
                        object itemKey = entry.Key;
                        if (!(itemKey is string))
                        {
                            itemKey = RuntimeServices.Coerce(itemKey, typeof(string));
                        }
                        // Only the keys of each section table are used, as item ids; the values
                        // are ignored.
                        items.push(Items.getItem((string)itemKey));
                        UnityRuntimeServices.Update(sectionEnumerator, entry);
                    }
                }
            }
            else
            {
                // A plain item becomes a one-element list, so the loop below treats both paths
                // alike.
                items = new Hashtable[]
                {
                    item
                };
            }
        }
        // atlas_name defaults to empty, which lets an item's config choose the atlas below.
        atlasName = Util.getStr(@params, "atlas_name", string.Empty);
        string imageKey = null;
        UnityScript.Lang.Array configImageKeys = new UnityScript.Lang.Array((IEnumerable)new string[] {"th", "th_bg", "tl", "bl"});
        UnityScript.Lang.Array tableImageKeys = new UnityScript.Lang.Array((IEnumerable)new string[] {"th", "th_bg", "th_dlr", "s0", "s1", "s2", "s3", "s4"});
        // Any nonzero value skips that source of images for every item.
        int skipConfigImages = Util.getInt(@params, "skip_config_images", 0);
        int skipTableImages = Util.getInt(@params, "skip_table_images", 0);
        IEnumerator itemEnumerator = UnityRuntimeServices.GetEnumerator(items);
        while (itemEnumerator.MoveNext())
        {
            object itemObj = itemEnumerator.Current;
            if (!(itemObj is Hashtable))
            {
                itemObj = RuntimeServices.Coerce(itemObj, typeof(Hashtable));
            }
            Hashtable entry = (Hashtable)itemObj;
            object configObj = entry["C"];
            if (!(configObj is Hashtable))
            {
                configObj = RuntimeServices.Coerce(configObj, typeof(Hashtable));
            }
            Hashtable config = (Hashtable)configObj;
            UnityRuntimeServices.Update(itemEnumerator, entry);
            if (!RuntimeServices.EqualityOperator(config, null) && skipConfigImages == 0)
            {
                // Set only while empty, so the first config that reaches this point fixes the
                // atlas for all later sprites. If config images are skipped or missing and no
                // atlas_name was given, IMG sprites carry an empty atlas name.
                if (atlasName == string.Empty)
                {
                    atlasName = Util.getStr(config, "atl", "root");
                }
                IEnumerator configKeyEnumerator = UnityRuntimeServices.GetEnumerator(configImageKeys);
                while (configKeyEnumerator.MoveNext())
                {
                    object keyObj = configKeyEnumerator.Current;
                    if (!(keyObj is string))
                    {
                        keyObj = RuntimeServices.Coerce(keyObj, typeof(string));
                    }
                    imageKey = (string)keyObj;
                    if (!RuntimeServices.EqualityOperator(config[imageKey], null))
                    {
                        // Each URL is the media path, a slash, and the raw field value.
                        string url = __Config.media_path + "/" + config[imageKey];
                        UnityRuntimeServices.Update(configKeyEnumerator, imageKey);
                        sprites.Add(new Boo.Lang.Hash { { "atlas", atlasName }, { "url", url } });
                    }
                }
            }
            object imagesObj = entry["IMG"];
            if (!(imagesObj is Hashtable))
            {
                imagesObj = RuntimeServices.Coerce(imagesObj, typeof(Hashtable));
            }
            Hashtable images = (Hashtable)imagesObj;
            UnityRuntimeServices.Update(itemEnumerator, entry);
            if (!RuntimeServices.EqualityOperator(images, null) && skipTableImages == 0)
            {
                IEnumerator tableKeyEnumerator = UnityRuntimeServices.GetEnumerator(tableImageKeys);
                while (tableKeyEnumerator.MoveNext())
                {
                    object keyObj = tableKeyEnumerator.Current;
                    if (!(keyObj is string))
                    {
                        keyObj = RuntimeServices.Coerce(keyObj, typeof(string));
                    }
                    imageKey = (string)keyObj;
                    if (!RuntimeServices.EqualityOperator(images[imageKey], null))
                    {
                        string url = __Config.media_path + "/" + images[imageKey];
                        UnityRuntimeServices.Update(tableKeyEnumerator, imageKey);
                        sprites.Add(new Boo.Lang.Hash { { "atlas", atlasName }, { "url", url } });
                    }
                }
            }
        }
        this.preloadSpritesToAtlases(sprites, 0, callback);
    }

    /// <summary>
    /// Walks the sprite list by recursion. Each step shows "Loading...n/total" (plain "Loading..."
    /// for the last sprite) and recurses with index + 1 from the Assets.get_texture callback, so
    /// downloads run one at a time. Once index reaches the end, it requests every URL again and
    /// adds each texture to its sprite's atlas. An empty list goes straight to that final step.
    /// </summary>
    public virtual void preloadSpritesToAtlases(UnityScript.Lang.Array all_sprites, int index, ICallable callback)
    {
        Hashtable sprite = null;
        string url = null;

        if (index < all_sprites.length)
        {
            sprite = all_sprites[index] as Hashtable;
            object urlObj = sprite["url"];
            if (!(urlObj is string)) urlObj = RuntimeServices.Coerce(urlObj, typeof(string));
            url = (string)urlObj;

            string loadingMsg = "Loading..." + (index + 1) + "/" + all_sprites.length;

            if (index + 1 == all_sprites.length) loadingMsg = "Loading...";

            UIController.instance.BusyLoader.setLoading(new Boo.Lang.Hash { { "msg", loadingMsg } });

            Assets.get_texture(url, new CallableFunc(args =>
            {
                this.preloadSpritesToAtlases(all_sprites, index + 1, callback);
                return null;
            }));
        }
        else
        {
            for (int i = 0; i < all_sprites.length; i++)
            {
                sprite = all_sprites[i] as Hashtable;
                object urlObj = sprite["url"];
                if (!(urlObj is string)) urlObj = RuntimeServices.Coerce(urlObj, typeof(string));
                url = (string)urlObj;
                // A fresh variable per iteration. sprite is declared outside the loop, so
                // callbacks that captured it would all see the last sprite.
                Hashtable placed = sprite;

                Assets.get_texture(url, new CallableFunc(args =>
                {
                    object atlasObj = placed["atlas"];
                    if (!(atlasObj is string))
                    {
                        atlasObj = RuntimeServices.Coerce(atlasObj, typeof(string));
                    }
                    // Each loaded texture goes into the atlas named by its own entry, which
                    // schedules that atlas's pack.
                    return this.getTextureFromAtlas((string)atlasObj, (Texture2D)args[0]);
                }));
            }

            // Clears the busy loader after a fixed 1 second and calls callback if it is set;
            // nothing here waits for the get_texture callbacks above.
            Util.lazyExec(null, 1f, new CallableFunc(args =>
            {
                UIController.instance.BusyLoader.setLoading(null);
                if (callback != null)
                {
                    callback.Call(new object[0]);
                }
                return null;
            }), null);
        }
    }
}
