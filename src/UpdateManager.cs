/*
 * Keeps downloadable game data (master tables and media) up to date by comparing a remote
 * bootstrap description against two local manifests. One manifest describes files packaged with
 * the build; the other describes files already downloaded into the persistent cache folder.
 * checkUpdates loads both manifests, fetches the bootstrap pointer, and if it names a new
 * bootstrap file, downloads that file. It then runs a version gate, the master-file pass and the
 * media pass in that order, saving the cache manifest before handing control back. The public
 * query methods later resolve a name to packaged Resources data or to a cached file URL using the
 * same two manifests.
 */
using System.Collections.Generic;
using Hashtable = System.Collections.Hashtable;
using Hash = Boo.Lang.Hash;
using UnityEngine;

using System;
using System.Collections;

[Serializable]
public class UpdateManager : EventDispatcher
{
    private Hashtable _cacheManifest;   // The manifest for the Persistent (cache) storage
    private Hashtable _packedManifest;  // The manifest for the BuildInfo (packed) storage

    /// <summary>
    /// Starts with empty manifests, so the query methods return false or null instead of failing if
    /// they run before checkUpdates.
    /// </summary>
    public UpdateManager ()
    {
        _cacheManifest = new Hashtable ();
        _packedManifest = new Hashtable ();
    }

    public virtual void  checkUpdates (Boo.Lang.ICallable callback)
    {
        // In local mode and on the web player platforms no manifests are loaded and the callback
        // fires at once; the packed and cache manifests stay empty.
        if (__Config.MODE == "local" || Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer) {
            callback.Call (new object[0]);
            return;
        }
        // Both manifests must be loaded before checkForFileUpdates, because the comparisons in the
        // later passes read from both of them.
        this.loadAppBuildInfo ();
        this.loadCacheManifest ();
        // Only after we have the local manifests loaded,
        // Do the check for Remote updates
        this.checkForFileUpdates (callback);
    }

    /// <summary>
    /// Rebuilds _packedManifest from AppBuildInfo: master_index maps each master file name to its
    /// url, and media_index marks each packed media file name with the value 1 as a presence flag.
    /// </summary>
    private void  loadAppBuildInfo ()
    {
        // Set the packaged master files
        //      also create a master_index with fileName as key for faster lookup later
        Hashtable packedMasterIndex = new Hash ();
        Hashtable masterHash;
        System.Collections.IEnumerator masterHash_iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(AppBuildInfo.MASTER_FILES);
        while (masterHash_iterator.MoveNext()) {
            masterHash = (Hashtable) masterHash_iterator.Current;
            packedMasterIndex[masterHash["name"]] = masterHash["url"];
        }

        // Set the packaged media files (accessible by filename)
        Hashtable packedMediaIndex = new Hash ();
        string file;
        System.Collections.IEnumerator file_iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(AppBuildInfo.PACKED_MEDIA);
        while (file_iterator.MoveNext()) {
            file = (string) file_iterator.Current;
            packedMediaIndex[file] = 1;
        }

        this._packedManifest = new Hash {
            {"media_index", packedMediaIndex}, 
            {"master_index", packedMasterIndex}
        };
    }

    /// <summary>
    /// Fetches a small bootstrap.json whose bootstrap_file field names the current full bootstrap.
    /// If it equals the name stored in the cache manifest, nothing is downloaded and the callback
    /// runs.
    /// </summary>
    private void  checkForFileUpdates (Boo.Lang.ICallable callback)
    {
        // The random query value makes each request URL differ, so an intermediate cache does not
        // return an older bootstrap.json.
        var bootstrap_url = __Config.bootloader_path + "/bootloader.json?_rand=" + 
            UnityEngine.Random.RandomRange (0, 9999999);

        IO.request (bootstrap_url, new Hash (), delegate(object response) {
            if (Boo.Lang.Runtime.RuntimeServices.ToBool (response)) {       // the response here is a Text (string) Response
                var bootstrap_data = JSONUtils.ParseJSON ((string) response);
                string bootstrap_file = (string) bootstrap_data["bootstrap_file"];

                // Check if the bootstrap file is different
                if (!object.Equals (this._cacheManifest ["bootstrap_file"], bootstrap_file)) {
                    // Download and check master files
                    this.downloadAndCheckBootstrapFile(bootstrap_file, callback);
                } else {
                    callback.Call (new object[0]);
                }
            } else {
                // On an empty or false response only a log line is written and the callback is not
                // called here.
                Debug.Log ("err");
            }
        }, new Hash {
            {"type", "text"}, 
            {"wait_till_success", true}
        });
    }
    

    /// <summary>
    /// Downloads the named bootstrap file, then either blocks on a store-update prompt or chains
    /// the master pass and the media pass.
    /// </summary>
    private void  downloadAndCheckBootstrapFile (string bootstrap_file, Boo.Lang.ICallable callback)
    {
        var bootstrap_url = __Config.media_path + "/" + bootstrap_file;
        
        IO.request (bootstrap_url, new Hash(), delegate(string response) {
            if (!string.IsNullOrEmpty(response)) {
                var bootstrap_data = JSONUtils.ParseJSON (response);

                // Check if we need to update the app instead
                int min_version_code = Util.getInt (bootstrap_data, "conf." + __Config.platform + ".min_version_code", 0);
                string current_version = Util.getStr (bootstrap_data, "conf." + __Config.platform + ".current_version", String.Empty);
                // Example: with version_code 12 and min_version_code 15, the prompt is shown. The
                // return below means the update callback is never invoked, so startup stops at
                // this message.
                if (__Config.version_code < min_version_code) {
                        Util.showMessage (new Hash {
                            {"title", "Version " + current_version},
                            {"msg", "Update Available! Please update to the latest version of the game from the store."},
                            {"buttons", "Goto Appstore"},
                            {"hide_close", true},
                            {"callback", new CallableAction<int> (delegate(int btn_index) {
                                // Opens ANDROID_PAGE_URL whichever button is pressed, then leaves
                                // a restart notice on screen with no close button.
                                Application.OpenURL (__Config.ANDROID_PAGE_URL);
                                Util.showMessage (new Hash {
                                    {"msg", "Please restart after the game update"},
                                    {"hide_close", true}
                                });
                            })}
                        });
                        return;
                }

                // Download and check files
                this.checkBootstrapFileMasterUpdates (bootstrap_data, new CallableAction (delegate() {
                    this.checkBootstrapFileMediaUpdates (bootstrap_data, new CallableAction (delegate() {
                        // Set the cached bootstrap file to this new one, and save the manifest.
                        this._cacheManifest ["bootstrap_file"] = bootstrap_file;
                        this.saveCacheManifest ();

                        // Call the callback at the very end
                        callback.Call (new object[0]);
                    }));
                }));
            }
        }, new Hash {
            {"type", "text"}, 
            {"wait_till_success", true}
        });
    }

    /// <summary>
    /// Queues each master file that is neither packaged nor cached, downloads the queue, and then
    /// records the bootstrap's full name-to-url mapping as the cached master_index.
    /// </summary>
    private void  checkBootstrapFileMasterUpdates (Hashtable bootstrap_data, Boo.Lang.ICallable callback)
    {
        // The cache table is keyed by url, because downloadAndCacheFiles records the url string it
        // downloaded.
        var bootstrap_files = (UnityScript.Lang.Array) bootstrap_data["master_files"];
        var cached_files = (Hashtable) this._cacheManifest["cache"];
        var packed_files = (Hashtable) this._packedManifest["master_index"];

        var update_urls = new UnityScript.Lang.Array ();
        Hashtable master_file;
        System.Collections.IEnumerator master_file_iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(bootstrap_files);
        while (master_file_iterator.MoveNext()) {
            master_file = (Hashtable) master_file_iterator.Current;

            // So now we have the master files so we need to check
            // 1. If the file is packaged already?
            if (object.Equals (packed_files[master_file["name"]], master_file["url"])) continue;
            // 2. If the file is cached already?
            if (cached_files != null && cached_files[master_file["url"]] != null) {
                continue;
            }

            update_urls.Add (master_file["url"]);
        }

        // Called even with an empty queue; downloadAndCacheFiles sees index 0 equal to length 0
        // and goes straight to this completion block.
        this.downloadAndCacheFiles(update_urls, new CallableAction (delegate() {
            // On complete save the new master index to file
            var new_master_index = new Hashtable ();
            Hashtable indexed_file;
            System.Collections.IEnumerator indexed_file_iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(bootstrap_files);
            while (indexed_file_iterator.MoveNext()) {
                indexed_file = (Hashtable) indexed_file_iterator.Current;
                new_master_index [indexed_file["name"]] = indexed_file["url"];
            }

            this._cacheManifest ["master_index"] = new_master_index;
            this.saveCacheManifest ();

            callback.Call (new object[0]);
        }), 0, "Updating Tables... ");
    }

    /// <summary>
    /// Works like the master pass, but media entries are plain file names, and a file counts as
    /// present when its name appears in either the packed media_index or the cache table.
    /// </summary>
    private void  checkBootstrapFileMediaUpdates (Hashtable bootstrap_data, Boo.Lang.ICallable callback)
    {
        var packed_media = (UnityScript.Lang.Array) bootstrap_data["packed_media"];
        var cached_media = (Hashtable) this._cacheManifest["cache"];
        var index_media = (Hashtable) this._packedManifest["media_index"];

        var update_urls = new UnityScript.Lang.Array ();
        string media_file;
        System.Collections.IEnumerator media_file_iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(packed_media);
        while (media_file_iterator.MoveNext()) {
            media_file = (string) media_file_iterator.Current;
            // So now we have the media files so we need to check
            // 1. If the file is packaged already?
            if (index_media != null && index_media[media_file] != null) {
                continue;
            }
            // 2. If the file is cached already?
            if (cached_media != null && cached_media[media_file] != null) {
                continue;
            }
                       
            update_urls.Add (media_file);
        }

        // This shortcut gives the same result as calling downloadAndCacheFiles with an empty
        // array, which would also call the callback straight away.
        if (update_urls.length == 0) {
            callback.Call (new object[0]);
            return;
        }

        this.downloadAndCacheFiles (update_urls, callback, 0, "Updating Chips... ");
    }
    
    /// <summary>
    /// Downloads the files one at a time by recursing on file_index from inside each download's
    /// completion callback. The callback runs once the index reaches the array length.
    /// </summary>
    private void  downloadAndCacheFiles (UnityScript.Lang.Array arr_files, Boo.Lang.ICallable callback, int file_index, string msg_prefix)
    {
        if (file_index == arr_files.length) {
            callback.Call (new object[0]);
            return;
        }
        
        // Example: file_index 2 of 10 with prefix "Updating Chips... " shows "Updating Chips...
        // 3/10".
        Main.instance.setSplashText (msg_prefix + (file_index + 1) + "/" + arr_files.length);
        
        string file = (string) arr_files[file_index];
        // Names that resolve outside the cache folder are logged and skipped without being added
        // to the cache table.
        if (!this.isInsideCacheFolder (file)) {
            Debug.Log ("Skipping file outside cache folder: " + file);
            this.downloadAndCacheFiles (arr_files, callback, file_index + 1, msg_prefix);
            return;
        }
        var url = __Config.media_path + "/" + file;
        
        downloadFile (url, new CallableAction<WWW> (delegate(WWW www) {
            var filepath = Application.persistentDataPath + "/cache/" + file;
            // Subfolders named in the file path must exist before WriteAllBytes, which does not
            // create directories.
            this.ensureCachePathExists (file);
            System.IO.File.WriteAllBytes (filepath, www.bytes);
            // Recording each file and saving the manifest immediately keeps completed downloads if
            // a later one is interrupted.
            this.addToCachedFiles (file);
            
            // Download next one
            this.downloadAndCacheFiles (arr_files, callback, file_index + 1, msg_prefix);
        }));
    }

    /// <summary>
    /// Resolves both the cache root and the candidate path to absolute form, so segments such as
    /// ".." are collapsed before the ordinal prefix comparison.
    /// </summary>
    private bool isInsideCacheFolder (string file)
    {
        if (string.IsNullOrEmpty (file)) return false;
        string cacheRoot = System.IO.Path.GetFullPath (Application.persistentDataPath + "/cache/");
        string fullPath = System.IO.Path.GetFullPath (Application.persistentDataPath + "/cache/" + file);
        return fullPath.StartsWith (cacheRoot, StringComparison.Ordinal);
    }

    /// <summary>
    /// The download runs as a coroutine on Main.instance, so this returns before the file arrives.
    /// </summary>
    public static void downloadFile (string url, Boo.Lang.ICallable callback)
    {
        Main.instance.StartCoroutine (_downloadFile (url, callback));
    }

    private static IEnumerator _downloadFile (string url, Boo.Lang.ICallable callback)
    {
        WWW www = new WWW (url);
        // Polls every 0.1 seconds and shows progress as a percentage; a progress of 0.42 is shown
        // as 42.
        while (!www.isDone) {
            Main.instance.setSplashProgress ((int)(www.progress * 100));
            yield return new WaitForSeconds (0.1f);
        }
        
        if (!string.IsNullOrEmpty(www.error)) {
            // Error downloading File... ask to retry
            Util.showMessage (new Hash {
                {"msg", "Error Downloading File... please retry!"},
                {"buttons", " Retry "}, 
                {"hide_close", true}, 
                {"callback", new CallableAction<int> (delegate(int btn_index) {
                        // Retry starts a fresh coroutine for the same url and callback; this one
                        // carries on to dispose its own failed request.
                        UpdateManager.downloadFile (url, callback);
                    })},
                {"depth_priority", 1000}    // message on top of splash (0 priority)
            });
        } else {
            callback.Call (new object[] { www });
        }
        
        www.Dispose ();
        www = null;
    }

    /// <summary>
    /// Creates the cache table on first use and marks the file with 1, the same presence flag that
    /// the lookups test with ToBool.
    /// </summary>
    private void  addToCachedFiles (string file_name)
    {
        var dict_file_urls = (Hashtable) this._cacheManifest ["cache"];
        if (dict_file_urls == null) dict_file_urls = new Hashtable ();
        dict_file_urls [file_name] = 1;
        this._cacheManifest ["cache"] = dict_file_urls;
        this.saveCacheManifest ();
    }
    
    /// <summary>
    /// The manifest lives at persistentDataPath/manifest.json, beside the cache folder rather than
    /// inside it. A missing file starts an empty manifest.
    /// </summary>
    private void  loadCacheManifest ()
    {
        // Need to make sure directory exist since we try to read from there first
        this.ensureCachePathExists ("s/m/dummy.png");
        
        var data = this.readFileString ("/manifest.json");
        if (data != null) {
            this._cacheManifest = JSONUtils.ParseJSON (data);
        } else {
            this._cacheManifest = new Hashtable ();
        }
    }
    
    /// <summary>
    /// Creates each folder in fileName except the last segment. "a/b/x.png" creates cache/a then
    /// cache/a/b, while a bare "x.png" creates nothing.
    /// </summary>
    private void  ensureCachePathExists (string fileName)
    {
        var path = Application.persistentDataPath + "/cache";
        var parts = (UnityScript.Lang.Array) fileName.Split ("/" [0]);
        parts.Pop ();   // remove the filename at the end
        string part;
        System.Collections.IEnumerator part_iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(parts);
        while (part_iterator.MoveNext()) {
            part = (string) part_iterator.Current;
            path += "/" + part;
            if (!System.IO.Directory.Exists (path)) {
                System.IO.Directory.CreateDirectory (path);
            }
        }
    }
    
    private void  saveCacheManifest ()
    {
        var data = JSONUtils.HashtableToJSON (this._cacheManifest);
        this.writeFileString ("/manifest.json", data);
    }
    
    /// <summary>
    /// Returns null when the file is absent, which loadCacheManifest uses to tell a first run from
    /// an existing manifest.
    /// </summary>
    private string  readFileString (string filename)
    {
        string path = Application.persistentDataPath + filename;
        if (!System.IO.File.Exists (path)) {
            return null;
        }
    
        //Open the File
        System.IO.StreamReader sr = new System.IO.StreamReader (path);
        string data = sr.ReadToEnd ();
        sr.Close ();
        
        return data;
    }
    
    private void  writeFileString (string filename, string data)
    {
        string path = Application.persistentDataPath + filename;

        // The old file is deleted before CreateText writes the JSON followed by a line break.
        System.IO.FileInfo file = new System.IO.FileInfo (path);
        if (file.Exists) {
            file.Delete ();
        }
        
        var sw = file.CreateText ();
        sw.WriteLine (data);
        sw.Close ();
    }

    /// <summary>
    /// Only answers for files shipped with the build; the value stored under the name is its url,
    /// so an empty url would count as not packaged.
    /// </summary>
    public virtual bool isMasterFilePackaged (string filename)
    {
        var packed_data = (Hashtable) this._packedManifest["master_index"];
        return packed_data != null && Boo.Lang.Runtime.RuntimeServices.ToBool (packed_data[filename]);
    }
    
    public virtual UnityEngine.Object getMasterFilePackagedData (string filename, System.Type type)
    {
        var packed_data = (Hashtable) this._packedManifest["master_index"];
        if (packed_data != null && Boo.Lang.Runtime.RuntimeServices.ToBool (packed_data[filename])) {
            // The packed media folder url should be %packed_media%/filenamewithoutextension
            string file_path = (string) packed_data[filename];
            // The part before the first dot of the stored url becomes the Resources path. For
            // example, "tables/items.json" loads "packed_media/tables/items".
            file_path = file_path.Split ("." [0])[0];
            string packed_url = "packed_media/" + file_path;
            return Resources.Load (packed_url, type);
        } else {
            return null;
        }
    }
    
    public virtual bool isMediaFilePackaged (string filename)
    {
        var packed_data = (Hashtable) this._packedManifest["media_index"];
        if (packed_data != null && packed_data[filename] != null) {
            return true;
        }
        // Logs the name of a media file that is not packaged before returning false.
        Debug.Log ("NE: " + filename);
        return false;
    }
    
    // Here the fileName to load must exactly match the Unity file name including the extension
    public virtual System.Object getMediaFilePackagedData (string filename, System.Type type)
    {
        var packed_data = (Hashtable) this._packedManifest["media_index"];
        if (packed_data != null && Boo.Lang.Runtime.RuntimeServices.ToBool (packed_data[filename])) {
            // Like the master lookup, everything from the first dot onward is cut off, since
            // Resources.Load takes paths without extensions.
            filename = filename.Split ("." [0])[0];   
            string packed_url = "packed_media/" + filename;
            if (type == typeof(Texture2D)) {
                Texture2D tex = (Texture2D) Resources.Load (packed_url, type);
                // Textures are passed through Assets.get_mip_map_texture_from_resource before
                // being returned; other types are returned as loaded.
                tex = Assets.get_mip_map_texture_from_resource (tex);
                return tex;
            } else {
                return Resources.Load (packed_url, type);
            }
        }
        return null;
    }
    
    /// <summary>
    /// Two-step lookup: the cached master_index maps the name to a url, and the url must then be
    /// present in the cache table.
    /// </summary>
    public virtual bool isMasterFileCached (string filename)
    {
        var index = (Hashtable) this._cacheManifest ["master_index"];
        if (index != null && Boo.Lang.Runtime.RuntimeServices.ToBool (index[filename])) {
            return this.isMediaFileCached ((string) index[filename]);
        }
        
        return false;
    }

    public virtual string getMasterFileCachedPath (string filename)
    {
        var index = (Hashtable) this._cacheManifest ["master_index"];
        if (index != null && Boo.Lang.Runtime.RuntimeServices.ToBool (index[filename])) {
            return this.getMediaFileCachedPath ((string) index[filename]);
        }
        
        return null;
    }
    
    public virtual bool isMediaFileCached (string filename)
    {
        var cached_data = (Hashtable) this._cacheManifest["cache"];
        return cached_data != null && Boo.Lang.Runtime.RuntimeServices.ToBool (cached_data[filename]);
    }
    
    public virtual string getMediaFileCachedPath (string filename)
    {
        var cached_data = (Hashtable) this._cacheManifest["cache"];
        if (cached_data != null && Boo.Lang.Runtime.RuntimeServices.ToBool (cached_data[filename])) {
            return "file://" + Application.persistentDataPath + "/cache/" + filename;
        } else {
            return null;
        }
    }

    /// <summary>
    /// Returns a new table holding only the bootstrap name and master index from the cache
    /// manifest; the individual cached file entries are not included.
    /// </summary>
    public virtual Hashtable getCacheDetails ()
    {
        Hashtable cacheDetails = new Hashtable ();
        if (this._cacheManifest != null) {
            cacheDetails["bootstrap_file"] = this._cacheManifest["bootstrap_file"];
            cacheDetails["master_index"] = this._cacheManifest["master_index"];
        }
        return cacheDetails;
    }
}
