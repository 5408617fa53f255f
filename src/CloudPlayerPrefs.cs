/*
 * Keeps typed key/value save data (floats, ints, strings and lists of each) in memory and writes
 * it to a compressed binary file under the persistent data path. It also syncs that data with the
 * cloud, either through Google Play saved games or through IGBackend byte upload and download
 * calls. There are two lazily created singleton instances from one Resources prefab: a personal
 * one, and a shared one that uses its own file, falls back to a bundled resource, never uploads
 * and skips the newer-save check. The save format is a 16-byte text header, a progress int, a Unix
 * timestamp, then six length-prefixed dictionaries, compressed with CLZF2. Cloud calls are gated
 * by IsSaving/IsLoading, chain through login and a first cloud load via one-shot handlers, and
 * report through the static OnCloudLoad/OnCloudSave events.
 */
#define USE_LOG

using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using IGBackendPlugin;
using IG;
using SimpleJson;

[ExecuteInEditMode]
public class CloudPlayerPrefs : MonoBehaviour
{

	public const int DefaultIcecreams = 500;

	//Whether to use google to sync games
	public static bool useGoogleSave = false;

	/// <summary>
	/// Filled on first Ptr() call and cleared in OnDestroy, so the next Ptr() builds and loads a
	/// fresh instance.
	/// </summary>
	static CloudPlayerPrefs m_ptr;
	static CloudPlayerPrefs m_sharedPtr;
	/// <summary>
	/// Selects the save file name, the log label and player id 0, and makes SaveToCloud return at
	/// once and loading skip the newer-save check.
	/// </summary>
	bool is_shared = false;

	/// <summary>
	/// Returns null when the prefab cannot be loaded; m_ptr then stays null, so every later call
	/// retries the load and logs the error again.
	/// </summary>
	public static CloudPlayerPrefs Ptr()
	{
		if (m_ptr == null) {
			m_ptr = LoadFromPrefab();
			if (m_ptr != null) {
				m_ptr.InitPersonal();
			}
		}
		return m_ptr;
	}

	public static CloudPlayerPrefs SharedPtr()
	{
		if (m_sharedPtr == null) {
			m_sharedPtr = LoadFromPrefab();
			if (m_sharedPtr != null) {
				m_sharedPtr.InitShared();
			}
		}
		return m_sharedPtr;
	}

	/// <summary>
	/// Each call instantiates a new copy of the prefab, which is why the personal and shared
	/// instances are separate objects with separate dictionaries.
	/// </summary>
	static CloudPlayerPrefs LoadFromPrefab()
	{
		// Make sure the backend exists before the prefab is loaded
		IGBackend.Ptr();
		var backPrefab = Resources.Load<GameObject>("IGBackend/CloudPlayerPrefs");
		if (backPrefab == null) {
			Debug.LogError("Assets/Resources/IGBackend/CloudPlayerPrefs.prefab could not be located.");
			return null;
		}
		var back = Instantiate(backPrefab);
		var backComponent = back.GetComponent<CloudPlayerPrefs>();
		if (backComponent == null) {
			Debug.LogError("CloudPlayerPrefs Component not found in Assets/Resources/IGBackend/CloudPlayerPrefs.prefab");
		}

		return backComponent;
	}

	private void InitPersonal()
	{
		base.gameObject.name = "CloudPlayerPrefs";
		// Runs while current_progress and current_timestamp are still 0, so any local file with
		// progress 0 and a timestamp above 0, or with progress above 0, is accepted.
		LoadLocal();
		DontDestroyOnLoad(this.gameObject);

		IsSaving = false;
		IsLoading = false;
		HasLoadedFromCloud = false;
	}

	private void InitShared()
	{
		DontDestroyOnLoad(this.gameObject);
		// Must be set before LoadLocal so that GetSaveFilePath picks the shared file, the resource
		// fallback applies and the progress/timestamp check is skipped.
		is_shared = true;
		LoadLocal();
		base.gameObject.name = "SharedCloudPlayerPrefs";
		IsSaving = false;
		IsLoading = false;
		HasLoadedFromCloud = false;
	}

	/// <summary>
	/// Both events are static and shared by both instances, so handlers must use the instance
	/// argument (or IsShared) to tell which store finished; the bool is the outcome.
	/// </summary>
	public static event System.Action<CloudPlayerPrefs, bool> OnCloudLoad;
	public static event System.Action<CloudPlayerPrefs, bool> OnCloudSave;

	/// <summary>
	/// Each value type has its own dictionary, so one key can exist in several at once; DeleteKey
	/// and HasKey cover all six.
	/// </summary>
	public Dictionary<string, float> floats = new Dictionary<string, float> ();
	public Dictionary<string, int> ints = new Dictionary<string, int> ();
	public Dictionary<string, string> strings = new Dictionary<string, string> ();
	public Dictionary<string, List<int>> intList = new Dictionary<string, List<int>> ();
	public Dictionary<string, List<float>> floatList = new Dictionary<string, List<float>> ();
	public Dictionary<string, List<string>> stringList = new Dictionary<string, List<string>> ();

	private void OnDestroy ()
	{
		if (m_ptr == this) {
			m_ptr = null;
		} else if (m_sharedPtr == this) {
			m_sharedPtr = null;
		}
	}

	/// <summary>
	/// Set to true when a cloud upload starts and back to false in its completion callback; while
	/// it or IsLoading is true, both cloud calls refuse to start.
	/// </summary>
	public bool IsSaving { get; private set; }

	public bool IsLoading { get; private set; }

	/// <summary>
	/// Set by every cloud response that reaches HandleCloudLoadResponse, including an empty one;
	/// the IGBackend upload path will not run until it is true.
	/// </summary>
	public bool HasLoadedFromCloud { get; private set; }

	string GetSaveFilePath()
	{
		if (is_shared) {
			return Application.persistentDataPath + "/SharedCloudPlayerPrefs.save";
		} else {
			return Application.persistentDataPath + "/CloudPlayerPrefs.save";
		}
	}

	public bool IsShared()
	{
		return is_shared;
	}

	/// <summary>
	/// Only clears memory; it also drops the "save_progress" int and resets the progress/timestamp
	/// baseline to 0, so the next load is compared against (0, 0). Call Save to persist the empty
	/// state.
	/// </summary>
	public void ClearAll ()
	{
		current_timestamp = 0;
		current_progress = 0;
		floats.Clear ();
		strings.Clear ();
		ints.Clear ();
		intList.Clear ();
		floatList.Clear ();
		stringList.Clear ();
	}

	/// <summary>
	/// Keys that are absent are ignored, so deleting a missing key is a no-op.
	/// </summary>
	public void DeleteKey (string key)
	{
		floats.Remove (key);
		strings.Remove (key);
		ints.Remove (key);
		intList.Remove (key);
		floatList.Remove (key);
		stringList.Remove (key);
	}

	public float GetFloat (string key, float defaultValue)
	{
		return floats.ContainsKey (key) ? floats [key] : defaultValue;
	}

	public int GetInt (string key, int defaultValue)
	{
		return ints.ContainsKey (key) ? ints [key] : defaultValue;
	}

	public void ChangeFloat (string key, float change, float defaultValue = 0)
	{
		float FloatVal = GetFloat (key, defaultValue);
		FloatVal += change;
		SetFloat (key, FloatVal);
	}

	/// <summary>
	/// Reads with the default, adds and writes back: with "coins" absent, ChangeInt("coins", 3, 10)
	/// stores 13.
	/// </summary>
	public void ChangeInt (string key, int change, int defaultValue = 0)
	{
		int IntVal = GetInt (key, defaultValue);
		IntVal += change;
		SetInt (key, IntVal);
	}

	/// <summary>
	/// The key doubles as the default, so a missing "title" returns "title".
	/// </summary>
	public string GetString (string key)
	{
		return GetString (key, key);
	}

	public string GetString (string key, string defaultValue)
	{
		return strings.ContainsKey (key) ? strings [key] : defaultValue;
	}

	/// <summary>
	/// A missing key yields a new list that is not stored, so adding to it changes nothing; an
	/// existing key returns the stored list itself, so changes to it are kept.
	/// </summary>
	public List<float> GetFloatList (string key)
	{
		return floatList.ContainsKey (key) ? floatList [key] : new List<float> ();
	}

	public List<int> GetIntList (string key)
	{
		return intList.ContainsKey (key) ? intList [key] : new List<int> ();
	}

	public List<string> GetStringList (string key)
	{
		return stringList.ContainsKey (key) ? stringList [key] : new List<string> ();
	}

	public void SetFloat (string key, float value)
	{
		floats [key] = value;
	}

	public void SetInt (string key, int value)
	{
		ints [key] = value;
	}

	public void SetString (string key, string value)
	{
		strings [key] = value;
	}

	/// <summary>
	/// Stores the caller's list reference, so later changes the caller makes to that list appear in
	/// the prefs and in the next save.
	/// </summary>
	public void SetIntList (string key, List<int> value)
	{
		intList [key] = value;
	}

	public void SetFloatList (string key, List<float> value)
	{
		floatList [key] = value;
	}

	public void SetStringList (string key, List<string> value)
	{
		stringList [key] = value;
	}

	/// <summary>
	/// Creates the list on first use, so the first AddIntToList("a", 5) leaves "a" as [5].
	/// </summary>
	public void AddIntToList (string listKey, int value)
	{
		if (!intList.ContainsKey (listKey)) {
			intList [listKey] = new List<int> ();
		}
		intList [listKey].Add (value);
	}

	public void AddFloatToList (string listKey, float value)
	{
		if (!floatList.ContainsKey (listKey)) {
			floatList [listKey] = new List<float> ();
		}
		floatList [listKey].Add (value);
	}

	public void AddStringToList (string listKey, string value)
	{
		if (!stringList.ContainsKey (listKey)) {
			stringList [listKey] = new List<string> ();
		}
		stringList [listKey].Add (value);
	}

	public bool HasKey (string key)
	{
		if (floats.ContainsKey (key) ||
		    strings.ContainsKey (key) ||
		    ints.ContainsKey (key) ||
		    intList.ContainsKey (key) ||
		    floatList.ContainsKey (key) || stringList.ContainsKey (key)) {
			return true;
		}
		return false;
	}

	public bool HasFloat (string key)
	{
		return floats.ContainsKey (key);
	}

	public bool HasInt (string key)
	{
		return ints.ContainsKey (key);
	}

	public bool HasString (string key)
	{
		return strings.ContainsKey (key);
	}

	public bool HasFloatList (string key)
	{
		return floatList.ContainsKey (key);
	}

	public bool HasIntList (string key)
	{
		return intList.ContainsKey (key);
	}

	public bool HasStringList (string key)
	{
		return stringList.ContainsKey (key);
	}

	/// <summary>
	/// Reads an int count, then for each entry a key length, UTF-8 key, value length and raw value
	/// bytes, advancing bi past all of them.
	/// </summary>
	Dictionary<string,byte[]> GetDictionary (byte[] bytes, ref int bi)
	{
		Dictionary<string,byte[]> dict = new Dictionary<string, byte[]> ();

		int count = ReadInt (bytes, ref bi);
		// Each entry needs at least 8 bytes for its two length ints, so with 40 bytes left at most
		// 5 entries fit; a larger count is rejected before any allocation.
		if (count < 0 || count > (bytes.Length - bi) / 8) {
			throw new FormatException ("Invalid entry count: " + count);
		}
		for (int i = 0; i < count; i++) {
			int keylen = ReadInt (bytes, ref bi);
			string key = ReadString (bytes, ref bi, keylen);
			int bytelen = ReadInt (bytes, ref bi);
			EnsureAvailable (bytes, bi, bytelen);
			byte[] value = new byte[bytelen];
			for (int b = 0; b < bytelen; b++) {
				value [b] = bytes [bi + b];
			}
			bi = bi + bytelen;
			// Dictionary.Add throws on a repeated key, which aborts the whole load through the
			// catch in LoadFromDecompressedBytes.
			dict.Add (key, value);
		}

		return dict;
	}

	/// <summary>
	/// Writes the generic layout GetDictionary reads: entry count, then per entry key length, key
	/// bytes, value length and value bytes, each length a 4-byte int.
	/// </summary>
	byte[] GetBytes (Dictionary<string,byte[]> dict)
	{
		List<byte> allBytes = new List<byte> ();
		allBytes.AddRange (BitConverter.GetBytes (dict.Count));

		foreach (KeyValuePair<string, byte[]> kv in dict) {
			byte[] keyBytes = Encoding.UTF8.GetBytes (kv.Key);
			allBytes.AddRange (BitConverter.GetBytes (keyBytes.Length));
			allBytes.AddRange (keyBytes);
			allBytes.AddRange (BitConverter.GetBytes (kv.Value.Length));
			allBytes.AddRange (kv.Value);
		}
		return allBytes.ToArray ();
	}

	static void EnsureAvailable (byte[] bytes, int bi, int len)
	{
		// Compares len with bytes.Length - bi instead of adding bi + len, so huge lengths cannot
		// overflow the check: with Length 10, bi 8 and len 4, 4 > 2 throws FormatException.
		if (len < 0 || bi < 0 || bi > bytes.Length || len > bytes.Length - bi) {
			throw new FormatException ("Invalid length " + len + " at offset " + bi);
		}
	}

	/// <summary>
	/// Refills the existing dictionary rather than replacing it, so references held to floats, ints
	/// and the others stay valid after a load.
	/// </summary>
	static void ReplaceContents<T> (Dictionary<string, T> target, Dictionary<string, T> source)
	{
		target.Clear ();
		foreach (KeyValuePair<string, T> kv in source) {
			target.Add (kv.Key, kv.Value);
		}
	}

	int ReadInt (byte[] bytes, ref int bi)
	{
		EnsureAvailable (bytes, bi, 4);
		// Assembles the int little-endian: bytes 01 02 00 00 give 0x0201 = 513.
		int res = (bytes [bi + 0]) | (bytes [bi + 1] << 8) | (bytes [bi + 2] << 16) | (bytes [bi + 3] << 24);
		bi = bi + 4;
		return res;
	}

	float ReadFloat (byte[] bytes, ref int bi)
	{
		EnsureAvailable (bytes, bi, 4);
		float res = BitConverter.ToSingle (bytes, bi);
		bi = bi + 4;
		return res;
	}

	/// <summary>
	/// Range-checks before decoding, so a bad length throws FormatException; a length of 0 yields
	/// an empty string.
	/// </summary>
	string ReadString (byte[] bytes, ref int bi, int len)
	{
		string res = "";
		EnsureAvailable (bytes, bi, len);
		res = Encoding.UTF8.GetString (bytes, bi, len);
		bi = bi + len;
		return res;
	}

	/// <summary>
	/// Each value becomes a 4-byte blob in the generic layout, which the loader reads back with
	/// ReadInt from offset 0.
	/// </summary>
	byte[] GetBytes (Dictionary<string,int> dict)
	{
		Dictionary<string, byte[]> tempDict = new Dictionary<string, byte[]> ();
		foreach (KeyValuePair<string, int> kv in dict) {
			tempDict.Add (kv.Key, BitConverter.GetBytes (kv.Value));
		}
		return GetBytes (tempDict);
	}

	byte[] GetBytes (Dictionary<string, float> dict)
	{
		Dictionary<string, byte[]> tempDict = new Dictionary<string, byte[]> ();
		foreach (KeyValuePair<string, float> kv in dict) {
			tempDict.Add (kv.Key, BitConverter.GetBytes (kv.Value));
		}
		return GetBytes (tempDict);
	}

	byte[] GetBytes (Dictionary<string, string> dict)
	{
		Dictionary<string, byte[]> tempDict = new Dictionary<string, byte[]> ();
		foreach (KeyValuePair<string, string> kv in dict) {
			tempDict.Add (kv.Key, Encoding.UTF8.GetBytes (kv.Value));
		}

		return GetBytes (tempDict);
	}

	/// <summary>
	/// Each list is first encoded as its own count-prefixed blob, so a list entry is nested: outer
	/// value length, then item count, then items.
	/// </summary>
	byte[] GetBytes (Dictionary<string,List<int>> dict)
	{
		Dictionary<string, byte[]> tempDict = new Dictionary<string, byte[]> ();
		foreach (KeyValuePair<string, List<int>> kv in dict) {
			tempDict.Add (kv.Key, GetBytes (kv.Value));
		}
		return GetBytes (tempDict);
	}

	byte[] GetBytes (Dictionary<string,List<float>> dict)
	{
		Dictionary<string, byte[]> tempDict = new Dictionary<string, byte[]> ();
		foreach (KeyValuePair<string, List<float>> kv in dict) {
			tempDict.Add (kv.Key, GetBytes (kv.Value));
		}
		return GetBytes (tempDict);
	}

	byte[] GetBytes (Dictionary<string,List<string>> dict)
	{
		Dictionary<string, byte[]> tempDict = new Dictionary<string, byte[]> ();
		foreach (KeyValuePair<string, List<string>> kv in dict) {
			tempDict.Add (kv.Key, GetBytes (kv.Value));
		}
		return GetBytes (tempDict);
	}

	/// <summary>
	/// For [7, 9] this gives a count of 2 followed by two ints, 12 bytes in all.
	/// </summary>
	byte[] GetBytes (List<int> list)
	{
		List<byte> allBytes = new List<byte> ();
		allBytes.AddRange (BitConverter.GetBytes (list.Count));
		foreach (int value in list) {
			allBytes.AddRange (BitConverter.GetBytes (value));
		}
		return allBytes.ToArray ();
	}

	byte[] GetBytes (List<float> list)
	{
		List<byte> allBytes = new List<byte> ();
		allBytes.AddRange (BitConverter.GetBytes (list.Count));
		foreach (float value in list) {
			allBytes.AddRange (BitConverter.GetBytes (value));
		}
		return allBytes.ToArray ();
	}

	byte[] GetBytes (List<string> list)
	{
		List<byte> allBytes = new List<byte> ();
		allBytes.AddRange (BitConverter.GetBytes (list.Count));
		foreach (string value in list) {
			byte[] bytes = Encoding.UTF8.GetBytes (value);
			allBytes.AddRange (BitConverter.GetBytes (bytes.Length));
			allBytes.AddRange (bytes);
		}
		return allBytes.ToArray ();
	}

	/// <summary>
	/// Each int takes 4 bytes, so a count above the remaining bytes divided by 4 cannot fit and is
	/// rejected.
	/// </summary>
	List<int> GetIntListFromBytes (byte[] bytes, ref int bi)
	{
		List<int> theList = new List<int> ();

		int listCount = ReadInt (bytes, ref bi);
		if (listCount < 0 || listCount > (bytes.Length - bi) / 4) {
			throw new FormatException ("Invalid list count: " + listCount);
		}
		for (int listIndex = 0; listIndex < listCount; listIndex++) {
			int listValue = ReadInt (bytes, ref bi);
			theList.Add (listValue);
		}

		return theList;
	}

	List<float> GetFloatListFromBytes (byte[] bytes, ref int bi)
	{
		List<float> theList = new List<float> ();

		int listCount = ReadInt (bytes, ref bi);
		if (listCount < 0 || listCount > (bytes.Length - bi) / 4) {
			throw new FormatException ("Invalid list count: " + listCount);
		}
		for (int listIndex = 0; listIndex < listCount; listIndex++) {
			float listValue = ReadFloat (bytes, ref bi);
			theList.Add (listValue);
		}

		return theList;
	}

	List<string> GetStringListFromBytes (byte[] bytes, ref int bi)
	{
		List<string> theList = new List<string> ();

		int listCount = ReadInt (bytes, ref bi);
		// Each string needs at least its 4-byte length prefix, so the same per-item bound applies
		// here.
		if (listCount < 0 || listCount > (bytes.Length - bi) / 4) {
			throw new FormatException ("Invalid list count: " + listCount);
		}
		for (int listIndex = 0; listIndex < listCount; listIndex++) {
			int listValueLength = ReadInt (bytes, ref bi);
			string listValue = ReadString (bytes, ref bi, listValueLength);
			theList.Add (listValue);
		}

		return theList;
	}

	/// <summary>
	/// Bumps the stored counter and mirrors it into current_progress, so after going from 3 to 4 a
	/// later load of a save with progress 3 is rejected as older.
	/// </summary>
	public void IncreaseSaveProgress ()
	{
		ChangeInt ("save_progress", 1);
		current_progress = GetSaveProgress ();
	}

	public int GetSaveProgress ()
	{
		return GetInt ("save_progress", 0);
	}

	/// <summary>
	/// Label used in the log messages of the save and load paths.
	/// </summary>
	public string FriendlyName ()
	{
		if (is_shared) {
			return "shared";
		} else if(useGoogleSave){
			return "personal (google play)";
		} else {
			return "personal";
		}
	}

	/// <summary>
	/// The cloud push sits after the file write in the same try, so it runs only if the local write
	/// succeeded; all exceptions are logged, not rethrown.
	/// </summary>
	public void Save (bool pushToCloud = true)
	{
		try {
			byte[] allBytes = CreateBytes ();

			string filepath = GetSaveFilePath ();
			System.IO.File.WriteAllBytes(filepath, allBytes);
			Debug.Log ("Saved local: " + FriendlyName ());
			if(pushToCloud ){
				SaveToCloud();
			}

		} catch (Exception ex) {
			Debug.LogError ("CloudPlayerPrefs could not be saved.");
			Debug.LogException (ex);
		}
	}

	/// <summary>
	/// Shared-only fallback; a missing asset leaves the in-memory data unchanged.
	/// </summary>
	void LoadFromResources ()
	{
		TextAsset sp = Resources.Load ("SharedPlayerPrefs") as TextAsset;
		if (sp != null) {
			LoadFromRawBytes (sp.bytes);
		}
	}

	/// <summary>
	/// With no file, the personal instance keeps its current (initially empty) data, while the
	/// shared one loads the bundled resource; read or parse exceptions are logged.
	/// </summary>
	public void LoadLocal ()
	{
		try {
			bool skipLocal = false;
			if (!skipLocal && System.IO.File.Exists (GetSaveFilePath ())) {
				LoadFromRawBytes (System.IO.File.ReadAllBytes(GetSaveFilePath ()));
				Debug.Log ("Loaded local: " + FriendlyName ());
			} else if (is_shared) {
				LoadFromResources ();
				Debug.Log ("Loaded from resources: " + FriendlyName ());
			}
		} catch (Exception ex) {
			Debug.LogError ("CloudPlayerPrefs could not be loaded");
			Debug.LogException (ex);
		}
	}

	/// <summary>
	/// The progress written is the stored "save_progress" int, not current_progress. The sections
	/// must stay in the order floats, ints, strings, floatList, intList, stringList that
	/// LoadFromDecompressedBytes reads.
	/// </summary>
	byte[] CreateBytes ()
	{
		int save_progress = GetSaveProgress ();
		

		List<byte> allBytes = new List<byte> ();

		allBytes.AddRange (Encoding.UTF8.GetBytes ("CloudPlayerPrefs")); //16 bytes
		allBytes.AddRange (BitConverter.GetBytes (save_progress));
		// Stamped with the current time on every call, so each new save outranks an older one at
		// the same progress.
		allBytes.AddRange (BitConverter.GetBytes (TimeStamp() ));

		allBytes.AddRange (GetBytes (floats));
		allBytes.AddRange (GetBytes (ints));
		allBytes.AddRange (GetBytes (strings));
		allBytes.AddRange (GetBytes (floatList));
		allBytes.AddRange (GetBytes (intList));
		allBytes.AddRange (GetBytes (stringList));

		return CLZF2.Compress (allBytes.ToArray ());
	}

	/// <summary>
	/// Whole seconds since 1970-01-01 UTC, truncated toward zero to an int.
	/// </summary>
	public static int TimeStamp ()
	{			
		DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		double timestamp = (DateTime.UtcNow - epochStart).TotalSeconds;
		
		return (int)(timestamp);
	}

	/// <summary>
	/// Callers in this class ignore the returned success flag.
	/// </summary>
	bool LoadFromRawBytes (byte[] bytes)
	{
		return LoadFromDecompressedBytes (CLZF2.Decompress (bytes));
	}

	/// <summary>
	/// Progress and timestamp of the last accepted load (progress also follows
	/// IncreaseSaveProgress); they are the baseline for rejecting older saves and are 0 at start
	/// and after ClearAll.
	/// </summary>
	int current_progress;
	int current_timestamp;

	/// <summary>
	/// For the personal store, incoming data must have higher progress, or equal progress and a
	/// newer timestamp: against (5, 1000), (5, 1000) and (4, 9999) are rejected while (5, 1001)
	/// loads. Shared data is always accepted.
	/// </summary>
	bool LoadFromDecompressedBytes (byte[] bytes)
	{
		try {
			if (ValidateBytes (bytes) == false) {
				Debug.LogError ("Bytes not in correct format");
				return false;
			}

			int bi = Encoding.UTF8.GetBytes ("CloudPlayerPrefs").Length;

			int theirProgress = ReadInt (bytes, ref bi);
			int theirTimestamp = ReadInt (bytes, ref bi);
			if (!is_shared) {
				if (current_progress > theirProgress) {
					Debug.Log ("Tried to load older save (progress). Tried: " + theirProgress + " Current: " + current_progress);
					return false;
				} else if (current_progress == theirProgress && current_timestamp >= theirTimestamp) {
					Debug.Log ("Tried to load older save (timestamp). Tried: " + theirTimestamp + " Current: " + current_timestamp);
					return false;
				}
			}

			// All six sections are parsed into new dictionaries first, so any exception leaves the
			// current data untouched and the method returns false.
			var newFloats = new Dictionary<string, float> ();
			foreach (KeyValuePair<string, byte[]> kv in GetDictionary(bytes, ref bi)) {
				// Each value blob is its own array, so its reads start from a fresh offset of 0.
				int _bi = 0;
				float v = ReadFloat (kv.Value, ref _bi);
				newFloats.Add (kv.Key, v);
			}

			var newInts = new Dictionary<string, int> ();
			foreach (KeyValuePair<string, byte[]> kv in GetDictionary(bytes, ref bi)) {
				int _bi = 0;
				int v = ReadInt (kv.Value, ref _bi);
				newInts.Add(kv.Key, v);
			}

			var newStrings = new Dictionary<string, string> ();
			foreach (KeyValuePair<string, byte[]> kv in GetDictionary(bytes, ref bi)) {
				string v = Encoding.UTF8.GetString (kv.Value, 0, kv.Value.Length);
				newStrings.Add (kv.Key, v);
			}

			var newFloatList = new Dictionary<string, List<float>> ();
			foreach (KeyValuePair<string, byte[]> kv in GetDictionary(bytes, ref bi)) {
				int _bi = 0;
				newFloatList.Add (kv.Key, GetFloatListFromBytes (kv.Value, ref _bi));
			}

			var newIntList = new Dictionary<string, List<int>> ();
			foreach (KeyValuePair<string, byte[]> kv in GetDictionary(bytes, ref bi)) {
				int _bi = 0;
				newIntList.Add (kv.Key, GetIntListFromBytes (kv.Value, ref _bi));
			}

			var newStringList = new Dictionary<string, List<string>> ();
			foreach (KeyValuePair<string, byte[]> kv in GetDictionary(bytes, ref bi)) {
				int _bi = 0;
				newStringList.Add (kv.Key, GetStringListFromBytes (kv.Value, ref _bi));
			}

			// Reached only after every section parsed, so the baseline and contents change
			// together.
			current_progress =  theirProgress;
			current_timestamp = theirTimestamp;

			ReplaceContents (floats, newFloats);
			ReplaceContents (ints, newInts);
			ReplaceContents (strings, newStrings);
			ReplaceContents (floatList, newFloatList);
			ReplaceContents (intList, newIntList);
			ReplaceContents (stringList, newStringList);

			return true;

		} catch (Exception ex) {
			Debug.LogException (ex);
		}
		return false;
	}

	/// <summary>
	/// One-shot handler: it unsubscribes after the first login result, whether or not the login
	/// succeeded.
	/// </summary>
	void SaveAfterLogin (bool success)
	{
		if (success) {
			SaveToCloud ();
		}
		IGBackend.OnLogin -= SaveAfterLogin;
	}

	void LoadAfterLogin (bool success)
	{
		if (success) {
			LoadFromCloud ();
		}
		IGBackend.OnLogin -= LoadAfterLogin;
	}

	/// <summary>
	/// Removed after the first OnCloudLoad from any instance, whatever its outcome; it saves only
	/// when that load was personal and successful.
	/// </summary>
	void SaveAfterLoad (CloudPlayerPrefs prefs, bool success)
	{
		if (!prefs.is_shared && success) {
			prefs.SaveToCloud ();
		}
		OnCloudLoad -= SaveAfterLoad;
	}

	/// <summary>
	/// The Google Play path uploads directly. The IGBackend path first requires a login with a
	/// positive player id, then a completed cloud fetch, and queues itself behind each via one-shot
	/// handlers before uploading.
	/// </summary>
	public void SaveToCloud ()
	{
		if (is_shared) {
			return;
		}
		
		if (IsSaving || IsLoading) {
			Debug.LogError ("Trying to save to cloud but already " + (IsSaving ? "saving" : "loading"));
			return;
		}

		// This path skips the login and HasLoadedFromCloud checks; success or failure comes only
		// from the request status.
		if (!is_shared && useGoogleSave) {
			IsSaving = true;
			GooglePlaySaveHelper.SaveGame (
				"savegame.dat",
				CreateBytes (),
				delegate (SavedGameRequestStatus status) {
					IsSaving = false;

					Debug.Log (FriendlyName () + " saved to cloud: " + status);
					
					if (status == SavedGameRequestStatus.Success) {
						if (OnCloudSave != null) {
							OnCloudSave (this, true);
						}
					} else {
						if (OnCloudSave != null) {
							OnCloudSave (this, false);
						}
					}
				});
		} else {

			if (!is_shared) {
				// A player id of 0 or below is treated the same as not being logged in.
				if (!IGBackend.IsLoggedIn || GetPlayerID () <= 0) { 
					Debug.Log ("Trying to save to cloud before logging in! Logging in...");
					// When a login is already running, no handler is added and the method returns,
					// so this save request is not retried.
					if (!IGBackend.IsLoggingIn) {
						IGBackend.OnLogin += SaveAfterLogin;
						IGBackend.Ptr ().Login ();
					}
					return;
				}
			} 

			// Ensures an upload always follows at least one cloud fetch; SaveAfterLoad then
			// uploads once the fetch succeeds.
			if (!HasLoadedFromCloud) {
				Debug.LogError ("Trying to save to cloud before successfull loading (from cloud)! Loading...");
				OnCloudLoad += SaveAfterLoad;
				LoadFromCloud ();
				return;
			}

			Debug.Log ("Saving to cloud: " + FriendlyName ());
			
			IsSaving = true;
			
			IGBackend.Ptr ().SendBytesToCloud (
				CreateBytes (),
				GetPlayerID (), 
				delegate(WWW www) {
					IsSaving = false;
		
					if (!string.IsNullOrEmpty (www.error)) {
						Debug.LogError (FriendlyName () + " could not save to cloud:" + www.error);

						if (OnCloudSave != null) {
							OnCloudSave (this, false);
						}
					} else {
						try {
							// The reply must be a JSON object whose "status" is "ok"; any parse or
							// lookup exception is caught below and reported as a failed save.
							JsonObject res = SimpleJson.SimpleJson.DeserializeObject<JsonObject> (www.text);

							string status = res ["status"].ToString ();
							if (status == "ok") {
								Debug.Log (FriendlyName () + " saved to cloud: ok");
								if (OnCloudSave != null) {
									OnCloudSave (this, true);
								}
							} else {
								Debug.LogError (FriendlyName () + " could not save to cloud:" + res ["message"].ToString ());
								if (OnCloudSave != null) {
									OnCloudSave (this, false);
								}
							}
						} catch (Exception e) {
							Debug.LogError ("Cloud save error");
							Debug.LogException (e);

							if (OnCloudSave != null) {
								OnCloudSave (this, false);
							}
						}
					}
				}
			);
		}
	}

	/// <summary>
	/// Marks the cloud as fetched before parsing, so HasLoadedFromCloud is true even if parsing
	/// fails, and it unlocks start levels after every response.
	/// </summary>
	void HandleCloudLoadResponse (byte[] bytes)
	{
		HasLoadedFromCloud = true;
		// Under 10 bytes counts as no cloud save: local data stays, gifts may be applied and
		// pushed, and the load is reported as successful.
		if (bytes.Length < 10) {
			if(!is_shared && IGBackend.Ptr().GiveGifts()) {
				Debug.Log("Gifts received");
				Save(true);
			}
			if (OnCloudLoad != null) {
				OnCloudLoad (this, true);
			}
		} else {

			try {
				byte[] decBytes = CLZF2.Decompress (bytes);

				// The result of LoadFromDecompressedBytes is not checked, so an older cloud copy
				// leaves the local data in place and the event still reports true.
				if (ValidateBytes (decBytes)) {

					LoadFromDecompressedBytes (decBytes);
					var saveToCloud = false;
					if(!is_shared && IGBackend.Ptr().GiveGifts()) {
						saveToCloud = true;
					}
					// Always rewrites the local file, and pushes to the cloud only when gifts were
					// granted; IsLoading is already false, so the push is not blocked.
					Save (saveToCloud);
				
					if (OnCloudLoad != null) {
						OnCloudLoad (this, true);
					}
				} else {

					if (OnCloudLoad != null) {
						OnCloudLoad (this, false);
					}
				}
			} catch (Exception ex){
				Debug.LogError("Exception when trying to handle cloud load response");
				Debug.LogException(ex);
				if (OnCloudLoad != null) {
					OnCloudLoad (this, false);
				}
			}
		}

		// unlock start levels
		LevelManager.UnlockStartLevels();
	}

	/// <summary>
	/// Refuses while any cloud request is running, and sends the result through OnCloudLoad or
	/// HandleCloudLoadResponse.
	/// </summary>
	public void LoadFromCloud ()
	{
		if (IsSaving || IsLoading) {
			Debug.LogError ("Trying to load from cloud but already " + (IsSaving ? "saving" : "loading"));
			return;
		}
		
		Debug.Log ("Loading from cloud... " + FriendlyName ());

		if (!is_shared && useGoogleSave) {
			IsLoading = true;
			GooglePlaySaveHelper.LoadGame (
				"savegame.dat",
				delegate(SavedGameRequestStatus status, byte[] data) {
					IsLoading = false;

					Debug.Log (FriendlyName () + ": Loaded from cloud");

					if (status == SavedGameRequestStatus.Success) {
						HandleCloudLoadResponse (data);
					} else {
						Debug.LogError ("" + status);
						if (OnCloudLoad != null) {
							OnCloudLoad (this, false);
						}
					}
				});
		} else {

			// Shared loads skip the login check and request player id 0.
			if (!is_shared) {
				if (!IGBackend.IsLoggedIn || GetPlayerID () <= 0) {
					Debug.LogError ("Trying to load from cloud before logging in!");
					if(!IGBackend.IsLoggingIn) {
						IGBackend.OnLogin += LoadAfterLogin;
						IGBackend.Ptr ().Login ();
					}
					return;
				}
			}
			
			IsLoading = true;
			
			IGBackend.Ptr ().LoadBytesFromCloud (
				GetPlayerID (),
				delegate(WWW www) {
					// Cleared before handling, so HandleCloudLoadResponse can start a cloud save.
					IsLoading = false;

					Debug.Log (FriendlyName () + " loaded from cloud");
					
					if (!string.IsNullOrEmpty (www.error)) {
						Debug.LogError (www.error);
						if (OnCloudLoad != null) {
							OnCloudLoad (this, false);
						}
					} else {
						HandleCloudLoadResponse (www.bytes);
					}
				}
			);
		}
	}

	/// <summary>
	/// Checks that the first 16 bytes decode to the header text; shorter arrays fail without
	/// reading.
	/// </summary>
	bool ValidateBytes (byte[] bytes)
	{
		string text = "CloudPlayerPrefs";
		if (bytes.Length >= text.Length) {
			int bi = 0;
			string str = ReadString (bytes, ref bi, text.Length);
			return str == text;
		}
		return false;
	}

	/// <summary>
	/// The shared store always uses id 0, so its loads never depend on the current login.
	/// </summary>
	int GetPlayerID ()
	{
		return is_shared ? 0 : IGBackend.Ptr ().GetPlayerId ();
	}
}
