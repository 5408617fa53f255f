/*
 * A web backend client that Unity keeps across scene loads and creates on demand through Ptr(),
 * which reads the URL, game id and token from a Resources config and builds the component from a
 * prefab. Every call goes through Request, which starts a coroutine that waits for a WWW download
 * and then hands the finished WWW to a callback. JSON calls first pass through
 * GetValidatedParameters, which stamps identity fields and a hash, and are posted as one "json"
 * form field. Login saves the player and country ids to PlayerPrefs and queues gifts that
 * GiveGifts later applies. PostScore needs a positive player id from a login in this run or an
 * earlier one.
 */
#define USE_LOG

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;

[ExecuteInEditMode]
public class IGBackend : MonoBehaviour
{
    /// <summary>
    /// Raised with true only after a successful login and with false on every failure path in
    /// Login; it is static, so listeners can subscribe before the instance exists.
    /// </summary>
    public static event System.Action<bool> OnLogin;
    public static bool IsLoggedIn = false;
    /// <summary>
    /// Guards Login against overlapping requests; it is set just before the request starts and
    /// cleared at the start of its callback.
    /// </summary>
    public static bool IsLoggingIn = false;

    //static game_id, overwritten by config if it exists.
    //you should probably always hardcode the actual value as well.
    public static int game_id = -1;
    /// <summary>
    /// baseURL, token and game_id are shared static settings; Ptr() replaces all three from the
    /// config when any one of them is empty or game_id is not positive.
    /// </summary>
    public static string baseURL = string.Empty;
    public static string token = string.Empty;

    /// <summary>
    /// Resources paths leave out the file extension, so this reads a text asset named config under
    /// Resources/IGBackend; it returns null when the asset is missing.
    /// </summary>
    public static JsonObject LoadConfig()
    {
        TextAsset textAsset = Resources.Load<TextAsset>("IGBackend/config");
        if (textAsset != null)
        {
            var json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(textAsset.text);
            return json;
        }
        return null;
    }

    public static void SaveConfig(JsonObject json)
    {
    }

    //combine baseURL and another path, more elegant and safer than string + string
    public static string GetBackendURL(string path)
    {
        // Adds a slash only when neither side has one, so "api" plus "login.php" gives
        // "api/login.php", while "api/" plus "login.php" is joined as is.
        string url = baseURL;
        if (!url.EndsWith("/") && !path.StartsWith("/"))
        {
            url += "/";
        }
        return url + path;
    }

    static IGBackend ptr = null;

    /// <summary>
    /// Lazy singleton accessor: the first call loads settings if needed, instantiates the prefab
    /// and caches its component; later calls return the cached one. Every failure logs an error and
    /// returns null, so callers must be ready for null.
    /// </summary>
    public static IGBackend Ptr()
    {
        if (ptr == null)
        {
            //try load config
            if (string.IsNullOrEmpty(baseURL) || string.IsNullOrEmpty(token) || game_id <= 0)
            {
                JsonObject config = LoadConfig();
                if (config == null)
                {
                    Debug.LogError("Resources/IGBackend/config.json could not be located.");
                    return null;
                }
                baseURL = config["url"].ToString();
                game_id = Int32.Parse(config["game_id"].ToString());
                token = config["token"].ToString();
            }

            // Try to load backend prefab to the scene
            GameObject backend = Resources.Load<GameObject>("IGBackend/IGBackend");
            if (backend == null)
            {
                Debug.LogError("Assets/Resources/IGBackend/IGBackend.prefab could not be located.");
                return null;
            }

            //instantiate as GameObject ((it's fine that this is called by many)
            // and fetch the component I can forget this nasty thing
            GameObject new_ptr = GameObject.Instantiate(backend);
            // The prefab must carry this component; its Awake has already run on Instantiate,
            // which marks the object DontDestroyOnLoad and loads the saved ids.
            ptr = new_ptr.GetComponent<IGBackend>();
            if (ptr == null)
            {
                Debug.LogError("IGBackend Component not found in Assets/Resources/IGBackend/IGBackend.prefab");
                return null;
            }
        }
        return ptr;
    }



    /// <summary>
    /// Clearing ptr lets the next Ptr() build a fresh instance. The flags are reset because
    /// coroutines stop with this object, so an unfinished login callback would otherwise never
    /// clear IsLoggingIn.
    /// </summary>
    void OnDestroy()
    {
        ptr = null;
        IsLoggedIn = false;
        IsLoggingIn = false;
    }


    //Persistent data
    private int player_id = 0;
    /// <summary>
    /// Both ids are copied to PlayerPrefs after a successful login; 0 means none has been received
    /// yet.
    /// </summary>
    private int country_id = 0;


    //on awake
    void Awake()
    {
        // Keeps the backend alive across scene changes and restores the ids saved by an earlier
        // Login, so PostScore can work before a new login in this run.
        DontDestroyOnLoad(gameObject);
        player_id = PlayerPrefs.GetInt("player_id", 0);
        country_id = PlayerPrefs.GetInt("country_id", 0);
    }

    public int GetCountryId()
    {
        return country_id;
    }

    public int GetPlayerId()
    {
        return player_id;
    }


    //let's try the coroutine way !
    public void Request(string url, WWWForm form, System.Action<WWW> onRequestComplete = null)
    {
        // The string form of StartCoroutine passes only one argument, so url, form and callback
        // travel packed in an object array that _Request unpacks by position. The catch only
        // covers starting the coroutine, not failures during the download.
        try
        {
            StartCoroutine("_Request", new object[] { url, form, onRequestComplete });
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Used by every JSON request and by the cloud-save calls. It fills in a new object when given
    /// null.
    /// </summary>
    JsonObject GetValidatedParameters(JsonObject parameters = null)
    {
        if (parameters == null)
        {
            parameters = new JsonObject();
        }

        int platform_id = GetPlatformId();

        //these parameters will be included in every request
        parameters["game"] = game_id;
        // game, platform, player, device and token overwrite any values the caller set under those
        // keys.
        parameters["platform"] = platform_id;
        parameters["player"] = player_id;
        parameters["device"] = GetDeviceIDString();
        parameters["token"] = token;
        // country is filled from the saved country_id only when the caller did not set one, which
        // lets the high score query choose a country.
        if (!parameters.ContainsKey("country"))
            parameters["country"] = country_id;

        //hash
        parameters["hash"] = MD5("IG" + game_id + "SALT_PART_1" + platform_id + "Super" + GetDeviceIDString() + "SALT_PART_2" + token);

        // The hash built above covers only game, platform, device id and token, so changing player
        // or country after this call leaves it unchanged.
        return parameters;
    }


    public static string GetDeviceIDString()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    //send any request as JSON string constructed from jsonobject
    //you can send null as parameters just for url purposes
    public void Request(string url, JsonObject parameters = null, System.Action<WWW> onRequestComplete = null)
    {
        // Requests made this way are always POSTs, because the parameters travel as a form field
        // even when the caller passes null.
        parameters = GetValidatedParameters(parameters);

        WWWForm form = new WWWForm();
        form.AddField("json", parameters.ToString());

        Request(url, form, onRequestComplete);
    }

    /// <summary>
    /// A null form makes a GET and any other form makes a POST.
    /// </summary>
    IEnumerator _Request(object[] p)
    {
        string url = (string)p[0];
        WWWForm form = (WWWForm)p[1];
        System.Action<WWW> onRequestComplete = (System.Action<WWW>)p[2];

        WWW www;
        if (form != null)
        {
            www = new WWW(url, form);
        }
        else
        {
            www = new WWW(url);
        }

        // Yielding the WWW suspends the coroutine until the download finishes or fails.
        yield return www;

        if (onRequestComplete != null)
        {
            onRequestComplete(www);
        }
    }


    //ADS

    public void RequestAdRaw(int width, int height, System.Action<WWW> onRequestComplete)
    {
        JsonObject parameters = new JsonObject();
        parameters["w"] = width;
        parameters["h"] = height;
        // The language is sent as the integer value of Unity's SystemLanguage enum.
        parameters["lang"] = (int)Application.systemLanguage; //send current language for ad targeting

        string url = GetBackendURL("crosspromo/requestAd.php");

        Request(url, parameters, onRequestComplete);
    }

    public void RequestAd(int width, int height, System.Action<CrossPromoImage> onComplete)
    {
        RequestAdRaw(width, height, (www) =>
        {
            try
            {
                JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(www.text);

                // Any other status means no ad was found. Missing or non-numeric fields make
                // Int32.Parse or the indexer throw, and the catch then reports null.
                if (json["status"].ToString() == "found")
                {
                    int campaign = Int32.Parse(json["campaign"].ToString());
                    int image = Int32.Parse(json["image"].ToString());
                    int imgWidth = Int32.Parse(json["w"].ToString());
                    int imgHeight = Int32.Parse(json["h"].ToString());
                    string targetUrl = json["url"].ToString();

                    CrossPromoImage img = new CrossPromoImage(image, campaign, imgWidth, imgHeight, targetUrl);
                    onComplete(img);
                }
                else
                {
                    onComplete(null);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Ad request error");
                Debug.LogException(e);
                onComplete(null);
            }
        });
    }


    /// <summary>
    /// Describes one served ad. LoadImage fetches its picture and OnClick records the click and
    /// opens the target link.
    /// </summary>
    public class CrossPromoImage
    {
        public int imageID;
        public int campaignID;
        public int width;
        public int height;
        public string targetUrl;

        public CrossPromoImage(int imageID, int campaignID, int width, int height, string targetUrl)
        {
            this.imageID = imageID;
            this.campaignID = campaignID;
            this.width = width;
            this.height = height;
            this.targetUrl = targetUrl;
        }

        public void LoadImage(System.Action<Texture2D> onRequestComplete)
        {
            // The path already starts with "/", so GetBackendURL inserts no separator of its own.
            string url = GetBackendURL("/crosspromo/image.php?campaign=" + campaignID + "&image=" + imageID);
            // The (WWWForm)null cast picks the form overload, which makes a plain GET with no json
            // field or identity fields.
            Ptr().Request(url, (WWWForm)null, (www) =>
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    onRequestComplete(www.texture);
                }
                else
                {
                    Debug.LogError(www.error);
                    onRequestComplete(null);
                }
            });
        }

        public void OnClick()
        {
            // The click is reported first, with no callback, and the link opens right away without
            // waiting for the reply.
            Ptr().AdClicked(imageID, campaignID);
            Application.OpenURL(targetUrl);
        }
    }

    public void AdClicked(int image, int campaign, System.Action<WWW> onRequestComplete = null)
    {
        JsonObject parameters = new JsonObject();
        parameters["image"] = image;
        parameters["campaign"] = campaign;

        string url = GetBackendURL("crosspromo/click.php");

        Request(url, parameters, onRequestComplete);
    }


    //CLOUD SAVE
    //send file in
    public void SendBytesToCloud(byte[] bytes, int playerid, System.Action<WWW> onRequestComplete = null)
    {
        // Binary data needs a multipart form, so this builds its own form instead of using the
        // JSON Request overload.
        string url = GetBackendURL("cloudsave/save.php");
        JsonObject parameters = GetValidatedParameters();
        // Replaces the player id set by GetValidatedParameters, so the save can target a given
        // player; the hash does not include player, so it stays the same.
        parameters["player"] = playerid;

        WWWForm form = new WWWForm();
        form.AddBinaryData("save", bytes, "save", "application/octet-stream");
        form.AddField("json", parameters.ToString());

        Request(url, form, onRequestComplete);
    }

    //load file out
    public void LoadBytesFromCloud(int playerid, System.Action<WWW> onRequestComplete = null)
    {
        // Sends only the json field. The saved bytes come back in the WWW that the callback
        // receives.
        string url = GetBackendURL("cloudsave/load.php");
        JsonObject parameters = GetValidatedParameters();
        parameters["player"] = playerid;

        WWWForm form = new WWWForm();
        form.AddField("json", parameters.ToString());
        Request(url, form, onRequestComplete);
    }

    /// <summary>
    /// These queues are filled by ParseGifts during Login and emptied by GiveGifts.
    /// </summary>
    Dictionary<string, int> giftInts = new Dictionary<string, int>();
    Dictionary<string, float> giftFloats = new Dictionary<string, float>();
    Dictionary<string, string> giftStrings = new Dictionary<string, string>();

    //parse gifts from login response json
    private void ParseGifts(JsonObject json)
    {
        // Clearing first means gifts from an earlier login never carry over. A response without
        // "gifts" leaves the queues empty.
        giftInts.Clear();
        giftFloats.Clear();
        giftStrings.Clear();

        if (!json.ContainsKey("gifts"))
        {
            return;
        }

        // This cast sits outside the try. If "gifts" is not an object, the exception goes back to
        // Login's inner catch and the login is reported as failed, even though the ids have
        // already been saved.
        JsonObject gifts = (JsonObject)json["gifts"];

        try
        {
            if (gifts.ContainsKey("ints"))
            {
                JsonObject ints = (JsonObject)gifts["ints"];
                foreach (string key in ints.Keys)
                {
                    int value = 0;
                    // Values that do not parse are skipped quietly. An exception part way through
                    // keeps whatever was already added to the queues.
                    if (Int32.TryParse(ints[key].ToString(), out value))
                    {
                        giftInts[key] = value;
                    }
                }
            }
            if (gifts.ContainsKey("floats"))
            {
                JsonObject floats = (JsonObject)gifts["floats"];
                foreach (string key in floats.Keys)
                {
                    float value = 0;
                    if (float.TryParse(floats[key].ToString(), out value))
                    {
                        giftFloats[key] = value;
                    }
                }
            }
            if (gifts.ContainsKey("strings"))
            {
                JsonObject strings = (JsonObject)gifts["strings"];
                foreach (string key in strings.Keys)
                {
                    string value = strings[key].ToString();
                    giftStrings[key] = value;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error while parsing gifts");
            Debug.LogException(e);
        }
    }

    //attempt to save gifts. Returns true if any gifts were applied
    public bool GiveGifts()
    {
        // The result is taken before anything is applied. Since the queues are cleared at the end,
        // a second call without a new login applies nothing and returns false.
        bool hasGifts = (giftInts.Count + giftFloats.Count + giftStrings.Count > 0);

        foreach (var pair in giftInts)
        {
            //Special case for ice creams:
			if (pair.Key == "icecreams")
            {
                // The "icecreams" key goes through ChangeInt with
                // CloudPlayerPrefs.DefaultIcecreams instead of SetInt; every other int key is set
                // directly.
                CloudPlayerPrefs.Ptr().ChangeInt(pair.Key, pair.Value, CloudPlayerPrefs.DefaultIcecreams);
            }
            else
            {
                CloudPlayerPrefs.Ptr().SetInt(pair.Key, pair.Value);
            }
        }
        foreach (var pair in giftFloats)
        {
            CloudPlayerPrefs.Ptr().SetFloat(pair.Key, pair.Value);
        }
        foreach (var pair in giftStrings)
        {
            CloudPlayerPrefs.Ptr().SetString(pair.Key, pair.Value);
        }

        giftInts.Clear();
        giftFloats.Clear();
        giftStrings.Clear();

        return hasGifts;
    }

    //login
    public void Login()
    {
        // A second call while a login is still running is refused with an error and raises no
        // OnLogin event.
        if (IsLoggingIn)
        {
            Debug.LogError("Already logging in!");
            return;
        }

        // The first login after install sends player 0, the default PlayerPrefs value, and the
        // server's reply supplies the real id.
        JsonObject parameters = GetValidatedParameters();

        string url = GetBackendURL("login.php");

        // Set just before the request starts so the guard above covers the whole round trip.
        IsLoggingIn = true;
        Debug.Log("Logging in to " + url);
        Request(url, parameters, (www) =>
        {
            // Cleared before parsing, so a login can be retried from an OnLogin handler.
            IsLoggingIn = false;
            try
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    try
                    {
                        //deserialize to a dictionary object
                        JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(www.text);

                        //analyze status
                        string status = json["status"].ToString();
                        // On "ok" the ids are saved, gifts are queued and only then is IsLoggedIn
                        // set and OnLogin(true) raised, so handlers can call GiveGifts straight
                        // away.
                        if (status == "ok")
                        {
                            //save id
                            player_id = Int32.Parse(json["id"].ToString());
                            PlayerPrefs.SetInt("player_id", player_id);

                            country_id = Int32.Parse(json["country"].ToString());
                            PlayerPrefs.SetInt("country_id", country_id);

                            // Flushes PlayerPrefs at once so the ids survive even if the app is
                            // closed without saving.
                            PlayerPrefs.Save();


                            //gifts
                            ParseGifts(json);

                            //success
                            IsLoggedIn = true;
                            Debug.Log("Login successful! Player id: " + player_id + " / " + GetDeviceIDString());

                            //callback
                            if (OnLogin != null)
                            {
                                OnLogin(true);
                            }
                        }
                        else
                        {
                            //login failed, debug output
                            Debug.LogError(json.ToString());
                            // Any status other than "ok" logs the whole response and reports
                            // failure.
                            if (OnLogin != null)
                            {
                                OnLogin(false);
                            }
                        }
                    }
                    catch (System.Exception exc)
                    {
                        // This catches parse errors and also exceptions thrown by OnLogin(true)
                        // handlers, so a throwing handler is followed by OnLogin(false).
                        Debug.LogError("Could not log in");
                        Debug.LogException(exc);
                        if (OnLogin != null)
                        {
                            OnLogin(false);
                        }
                    }
                }
                else
                {
                    //web error
                    Debug.LogError(www.error);
                    if (OnLogin != null)
                    {
                        OnLogin(false);
                    }
                }
            }
            catch (System.Exception exc)
            {
                // The last safety net: it logs the raw response text and error, then reports
                // failure.
                Debug.LogException(exc);

                if (www.text != null)
                {
                    Debug.Log("www response:");
                    Debug.Log(www.text);
                }

                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log("www error:");
                    Debug.Log(www.error);
                }

                if (OnLogin != null)
                {
                    OnLogin(false);
                }
            }
        });
    }

    //send a score to server
    public void PostScore(int gamemode, int score, System.Action<WWW> onRequestComplete = null)
    {
        // Checks the saved player id rather than IsLoggedIn, so a player id kept from an earlier
        // run is enough.
        if (player_id <= 0)
        {
            Debug.LogError("Tried to post score but not logged in.");
            return;
        }

        // This score hash is separate from the request hash and binds the player, game mode and
        // score together.
        string hash = MD5(player_id + "SCORE_SALT_PLACEHOLDER" + gamemode + "SCORE_SALT_PART_2" + score);

        JsonObject parameters = new JsonObject();
        parameters["gamemode"] = gamemode;
        parameters["score"] = score;
        parameters["scorehash"] = hash;

        string url = GetBackendURL("highscores/post.php");

        Request(url, parameters, onRequestComplete);
    }

    //Native Google Play Games integration instead of backend scores
    //Note that this silently fails if the connection is down, as the IGBackend has no knowledge of the Social stuff.
    public void PostScoreNative(int score, string leaderboard, System.Action<bool> callback = null)
    {
        // Goes straight to Unity's Social API and does not use Request or the backend at all.
        UnityEngine.Social.ReportScore(score, leaderboard, callback);
    }

    public enum HighscoreType { ALLTIME = 0, WEEK = 1, TODAY = 2 };

    //fetch highscores, returns json for easier parsing
    public void HighscoresListJson(int gamemode, int start, int count, int country_id = 0, HighscoreType type = HighscoreType.ALLTIME, System.Action<WWW> onRequestComplete = null)
    {
        // The "game" field set here is overwritten with the same game_id by
        // GetValidatedParameters.
        JsonObject parameters = new JsonObject();
        parameters["gamemode"] = gamemode;
        parameters["start"] = start;
        parameters["count"] = count;
        parameters["game"] = game_id;
        if (type == HighscoreType.TODAY)
        {
            // ALLTIME sends no "time" field at all.
            parameters["time"] = "today";
        }
        else if (type == HighscoreType.WEEK)
        {
            parameters["time"] = "week";
        }
        // With country_id 0 no "country" key is set, so GetValidatedParameters fills in the
        // player's saved country_id; for example, a saved country 5 is sent as country 5.
        if (country_id > 0)
        {
            parameters["country"] = country_id;
        }

        string url = GetBackendURL("highscores/list.php");

        Request(url, parameters, onRequestComplete);
    }

    public class HighScoreValue
    {
        public int rank;
        public int score;
        public string name;
        public int countryCode;
    }

    //list highscores and return using list
    public void HighscoresList(int gamemode, int start, int count, int country_id = 0, HighscoreType type = HighscoreType.ALLTIME, System.Action<List<HighScoreValue>> onRequestComplete = null)
    {
        // If the callback is null, the response is never parsed.
        HighscoresListJson(gamemode, start, count, country_id, type, (www) =>
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (onRequestComplete != null)
                {
                    List<HighScoreValue> list = new List<HighScoreValue>();
                    try
                    {
                        JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(www.text);
                        // A status other than "ok" still calls the callback, with an empty list.
                        if (json["status"].ToString() == "ok")
                        {
                            foreach (JsonObject score in (JsonArray)json["scores"])
                            {
                                HighScoreValue val = new HighScoreValue();
                                val.name = score["name"].ToString();
                                val.score = Int32.Parse(score["score"].ToString());
                                val.countryCode = Int32.Parse(score["country_id"].ToString());
                                val.rank = Int32.Parse(score["rank"].ToString());
                                list.Add(val);
                            }
                        }
                        onRequestComplete(list);
                    }
                    catch (System.Exception exc)
                    {
                        Debug.LogError("Highscore list fetch error");
                        Debug.LogException(exc);
                        // On a parse failure the callback gets the entries parsed before the
                        // failure, so the list can be partial.
                        onRequestComplete(list);
                    }
                }
            }
            else if (onRequestComplete != null)
            {
                // A network error gives an empty list, so callers cannot tell a failure from an
                // empty board.
                onRequestComplete(new List<HighScoreValue>());
            }
        });
    }

    //a ping method/connection checker
    public void CheckInternetConnection(System.Action<bool> callback)
    {
        // Sends a plain GET to baseURL itself. It reports true only when there is no error and the
        // body contains the fixed marker text; any other reply reports false.
        Request(baseURL, (WWWForm)null, (www) =>
        {
            if (!string.IsNullOrEmpty(www.error))
            {
                callback(false);
            }
            else if (www.text.Contains("EXAMPLE STUDIO"))
            {
                //server seems fine! wake up!
                callback(true);
            }
            else
            {
                //meh
                callback(false);
            }
        });
    }


    //UTILITY

    public static int GetPlatformId()
    {
        // The RuntimePlatform enum value as an integer; it is sent as the platform field and is
        // also part of the request hash.
        return (int)Application.platform;
    }

    public static string MD5(string strToEncrypt)
    {
        return MD5Helper.MD5.GetMd5String(strToEncrypt);
    }
}
