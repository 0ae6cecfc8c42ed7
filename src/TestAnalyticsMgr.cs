using System.Collections.Generic;
using System;
using UnityEngine;
using FullSerializer;
using System.IO;
using System.Diagnostics;
using System.Collections;
using Debug = UnityEngine.Debug;

/// <summary>
/// Runs in edit mode as well, so Awake, Start and Update also fire in the editor. That is why the
/// play-time paths check Application.isPlaying, and why the editor-only views check that it is
/// false.
/// </summary>
[ExecuteInEditMode]
public class TestAnalyticsMgr : MonoBehaviour
{
    private static TestAnalyticsMgr _instance;
    public static TestAnalyticsMgr Instance
    {
        get
        {
            // Unity's overloaded equality makes a destroyed manager also count as null, so it
            // triggers a fresh search. FindObjectOfType only finds active objects in loaded scenes
            // and may return null.
            if (_instance == null)
                _instance = FindObjectOfType<TestAnalyticsMgr>();
            return _instance;
        }
    }

    [HideInInspector]
    // player's line colors range
    public Color[] lineColors = { Color.black, Color.white, Color.blue, Color.green, Color.red, Color.yellow };

    private GameObject whiteDotPrefab;
    private GameObject dirLeftDotPrefab;
    private GameObject dirRightDotPrefab;
    private GameObject buttonDotPrefab;
    private Texture2D lineTexture;
    // for each player a line color
    private List<Texture2D> lineTextures = new List<Texture2D>();

    public string version;

    public float trackingInterval;

    [HideInInspector]
    public float currSectionStartTime;
    [HideInInspector]
    public float currSectionTotalTime;
    [HideInInspector]
    public float showTimeLength;

    [HideInInspector]
    public bool showInputData;
    [HideInInspector]
    public bool showTrackData;
    [HideInInspector]
    public bool showDeathData;
    [HideInInspector]
    public bool showTimestamp;

    readonly fsSerializer _serializer = new fsSerializer();

    LevelData currLevelData;
    SectionData currSectionData;
    private List<TestingData> persistantDatas = new List<TestingData>();
    private List<LevelData> levelDatas = new List<LevelData>();
    
    float startTime = 0;

    bool sessionStart = false;

    [HideInInspector]
    public string currDate;
    [HideInInspector]
    public string currPlayer;
    [HideInInspector]
    public float totalPlayedTime;
    [HideInInspector]
    public int totalDeath;
    [HideInInspector]
    public int totalInputTimes;
    [HideInInspector]
    public string levelData;

    public bool enable = false;
    public string tag;

    [HideInInspector]
    public AnimationClip clip;
    [HideInInspector]
    public float animationBeginTime;
    [HideInInspector]
    public float animationEndTime;

    string utcNowStr;

    System.Diagnostics.Process gameRecorderProcess;
    System.Diagnostics.Process playerRecorderProcess;

    public bool recordGame = false;
    public bool recordPlayer = false;
    public string webCamName;

    void Awake()
    {
        // Children are the dots that LoadFiles created in the editor. They are removed on entering
        // play so that recorded positions are not drawn over live play.
        if (Application.isPlaying)
        {
            for (int i = this.transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(this.transform.GetChild(i).gameObject);
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        if (!enable)
            return;
        // Sessions cached by earlier runs are resent here. Each send removes its own key only
        // after its upload reports done, so one interrupted again stays cached for the next start.
        if (Application.isPlaying)
        {
            string cacheKeysStr = PlayerPrefs.GetString("TestCacheKeys");
            if (cacheKeysStr != string.Empty && cacheKeysStr != null)
            {
                fsData deData = fsJsonParser.Parse(cacheKeysStr);
                object oldKeysObj = null;
                _serializer.TryDeserialize(deData, typeof(List<string>), ref oldKeysObj).AssertSuccessWithoutWarnings();
                List<string> oldKeysList = (List<string>)oldKeysObj;

                Debug.Log("cacheKeys.count: " + oldKeysList.Count);

                for (int i = 0; i < oldKeysList.Count; i++)
                {
                    string oldDataStr = PlayerPrefs.GetString(oldKeysList[i]);
                    Debug.Log("cacheKeys[i]: " + oldKeysList[i]);
                    Debug.Log("oldData: " + oldDataStr);
                    // A listed key whose entry is missing or empty is skipped, but it stays in the
                    // key list.
                    if (oldDataStr != null && oldDataStr!=string.Empty)
                    {
                        deData = fsJsonParser.Parse(oldDataStr);
                        _serializer.TryDeserialize(deData, typeof(TestingData), ref oldKeysObj).AssertSuccessWithoutWarnings();
                        TestingData oldData = (TestingData)oldKeysObj;

                        StartCoroutine(SendDataToServer(oldData, oldKeysList[i]));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds the session under a new key and appends that key to the "TestCacheKeys" JSON list. It
    /// also remembers the key in utcNowStr for the parameterless DeCache.
    /// </summary>
    private void Cache(TestingData testingData)
    {
        Debug.Log("[cache]");
        string cacheKeysStr = PlayerPrefs.GetString("TestCacheKeys");
        Debug.Log("cacheKeysStr: " + cacheKeysStr);
        if (cacheKeysStr == null || cacheKeysStr == string.Empty)
        {
            List<string> lsit = new List<string>();
            // DateTime.ToString has one-second resolution and follows the current culture. Two
            // caches in the same second share a key: the data entry is overwritten and the key
            // appears twice in the list.
            utcNowStr = System.DateTime.UtcNow.ToString();
            lsit.Add(utcNowStr);
            fsData data;
            _serializer.TrySerialize(typeof(List<string>), lsit, out data).AssertSuccessWithoutWarnings();
            cacheKeysStr = fsJsonPrinter.CompressedJson(data);
            PlayerPrefs.SetString("TestCacheKeys", cacheKeysStr);

            _serializer.TrySerialize(typeof(TestingData), testingData, out data).AssertSuccessWithoutWarnings();
            string testingDataStr = fsJsonPrinter.CompressedJson(data);

            Debug.Log("utcNowStr: " + utcNowStr);
            Debug.Log("testingDataStr: " + testingDataStr);
            PlayerPrefs.SetString(utcNowStr, testingDataStr);
            PlayerPrefs.Save();
        }
        else
        {
            fsData deData = fsJsonParser.Parse(cacheKeysStr);
            object cacheKeysObj = null;
            _serializer.TryDeserialize(deData, typeof(List<string>), ref cacheKeysObj).AssertSuccessWithoutWarnings();
            List<string> cacheKeys = (List<string>)cacheKeysObj;

            utcNowStr = System.DateTime.UtcNow.ToString();
            cacheKeys.Add(utcNowStr);
            fsData data;
            _serializer.TrySerialize(typeof(List<string>), cacheKeys, out data).AssertSuccessWithoutWarnings();
            cacheKeysStr = fsJsonPrinter.CompressedJson(data);
            PlayerPrefs.SetString("TestCacheKeys", cacheKeysStr);

            _serializer.TrySerialize(typeof(TestingData), testingData, out data).AssertSuccessWithoutWarnings();
            string testingDataStr = fsJsonPrinter.CompressedJson(data);

            Debug.Log("utcNowStr: " + utcNowStr);
            Debug.Log("testingDataStr: " + testingDataStr);
            PlayerPrefs.SetString(utcNowStr, testingDataStr);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Removes whichever key the latest Cache call produced. If another session was cached before
    /// this upload finished, the earlier key stays behind and is resent by Start on the next run.
    /// </summary>
    public void DeCache()
    {
        Debug.Log("[Decache]");
        string cacheKeysStr = PlayerPrefs.GetString("TestCacheKeys");
        fsData deData = fsJsonParser.Parse(cacheKeysStr);
        object cacheKeysObj = null;
        _serializer.TryDeserialize(deData, typeof(List<string>), ref cacheKeysObj).AssertSuccessWithoutWarnings();
        List<string> cacheKeys = (List<string>)cacheKeysObj;

        int index = 0;
        // The loop breaks right after RemoveAt because changing a List during foreach throws on
        // the next iteration. Only the first matching key is removed.
        foreach (string key in cacheKeys)
        {
            if(key== utcNowStr)
            {
                cacheKeys.RemoveAt(index);
                break;
            }
            index++;
        }
        fsData data;
        _serializer.TrySerialize(typeof(List<string>), cacheKeys, out data).AssertSuccessWithoutWarnings();
        cacheKeysStr = fsJsonPrinter.CompressedJson(data);
        PlayerPrefs.SetString("TestCacheKeys", cacheKeysStr);
        PlayerPrefs.DeleteKey(utcNowStr);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Same as DeCache() but for a key read back in Start. The key list is rewritten before the
    /// entry is deleted, and Save flushes both together.
    /// </summary>
    public void DeCache(string oldKey)
    {
        Debug.Log("[Decache] oldKey: "+oldKey);
        string cacheKeysStr = PlayerPrefs.GetString("TestCacheKeys");
        fsData deData = fsJsonParser.Parse(cacheKeysStr);
        object cacheKeysObj = null;
        _serializer.TryDeserialize(deData, typeof(List<string>), ref cacheKeysObj).AssertSuccessWithoutWarnings();
        List<string> cacheKeys = (List<string>)cacheKeysObj;

        int index = 0;
        foreach (string key in cacheKeys)
        {
            if (key == oldKey)
            {
                cacheKeys.RemoveAt(index);
                break;
            }
            index++;
        }
        fsData data;
        _serializer.TrySerialize(typeof(List<string>), cacheKeys, out data).AssertSuccessWithoutWarnings();
        cacheKeysStr = fsJsonPrinter.CompressedJson(data);
        PlayerPrefs.SetString("TestCacheKeys", cacheKeysStr);

        PlayerPrefs.DeleteKey(oldKey);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// The Data column receives the whole serialized TestingData, including its inner data string,
    /// not only the level JSON.
    /// </summary>
    public IEnumerator SendDataToServer(TestingData testingData, string oldCacheKey)
    {
        ParseClass parseClass = new ParseClass("/classes/Testing");

        ParseInstance pi = parseClass.New();

        fsData data;
        _serializer.TrySerialize(typeof(TestingData), testingData, out data).AssertSuccessWithoutWarnings();
        string testingDataStr = fsJsonPrinter.CompressedJson(data);

        pi.Set("PlayerId", testingData.playerId);
        pi.Set("Platform", testingData.platform);
        pi.Set("PlayAtDateTime", testingData.playAtDateTime);
        pi.Set("Version", testingData.version);
        pi.Set("Data", testingDataStr);
        pi.Set("Tag", testingData.tag);
        pi.Create(null);

        // Create only starts the request; polling isDone once per frame keeps the cache entry
        // until the request has finished.
        while (!pi.isDone)
        {
            yield return null;
        }

        DeCache(oldCacheKey);
        Debug.Log("Data sended!");
    }

    /// <summary>
    /// Builds the upload wrapper for the session that just ended. currLevelData must still be the
    /// session passed in, because its date becomes PlayAtDateTime.
    /// </summary>
    public IEnumerator SendDataToServer(string levelDataStr)
    {
        TestingData testingData = new TestingData();
        testingData.playerId = SystemInfo.deviceUniqueIdentifier;
        testingData.platform = "Windows";
        testingData.playAtDateTime = currLevelData.date;
        testingData.data = levelDataStr;
        testingData.version = version;
        testingData.tag = tag;

        fsData data;
        _serializer.TrySerialize(typeof(TestingData), testingData, out data).AssertSuccessWithoutWarnings();
        string analyticsData = fsJsonPrinter.CompressedJson(data);

        // Caching happens before the request starts, so quitting during the upload still leaves
        // the session on disk for Start to resend.
        Cache(testingData);

        ParseClass parseClass = new ParseClass("/classes/Testing");

        ParseInstance pi = parseClass.New();

        pi.Set("PlayerId", testingData.playerId);
        pi.Set("Platform", testingData.platform);
        pi.Set("PlayAtDateTime", testingData.playAtDateTime);
        pi.Set("Version", version);
        pi.Set("Data", analyticsData);
        pi.Set("Tag", tag);
        pi.Create(null);

        while(!pi.isDone)
        {
            yield return null;
        }

        DeCache();
        Debug.Log("Data sended!");
    }

    public void Death(Vector3 pos)
    {
        // Events outside a SectionStart/SectionEnd pair are dropped.
        if (currSectionData == null)
            return;
        // Timestamps are real seconds since SessionStart, so they ignore Time.timeScale and
        // pauses.
        float timestamp = Time.realtimeSinceStartup - startTime;
        // Positions are rounded to two decimals, e.g. 3.14159 becomes 3.14, which keeps the JSON
        // short.
        Vector3 posRound = new Vector3((float)Math.Round(pos.x, 2), (float)Math.Round(pos.y, 2), (float)Math.Round(pos.z, 2));
        currSectionData.deathDatas.Add(new DeathData(posRound, timestamp));

        // A hidden track point is added at the same place and time so the path and the animation
        // also pass through the death position. The false flag is later handed to
        // AnalyticsDot.Show.
        TrackPos(pos, false);
    }

    public void TrackPos(Vector3 pos, bool show = true)
    {
        if (currSectionData == null)
            return;
        float timestamp = Time.realtimeSinceStartup - startTime;
        Vector3 posRound = new Vector3((float)Math.Round(pos.x, 2), (float)Math.Round(pos.y, 2), (float)Math.Round(pos.z, 2));
        currSectionData.trackDatas.Add(new TrackData(posRound, timestamp, show));
    }

    public void Input(Vector3 pos, string type)
    {
        if (currSectionData == null)
            return;
        float timestamp = Time.realtimeSinceStartup - startTime;
        Vector3 posRound = new Vector3((float)Math.Round(pos.x, 2), (float)Math.Round(pos.y, 2), (float)Math.Round(pos.z, 2));
        currSectionData.inputDatas.Add(new InputData(posRound, timestamp, type));

        TrackPos(pos, false);
    }

    // wraps a value in quotes so it stays a single command line argument
    private static string QuoteArgument(string value)
    {
        // Embedded quotes are stripped and trailing backslashes trimmed, because a backslash right
        // before the closing quote would escape it under Windows argument parsing. For example, My
        // "Game"\ becomes "My Game", and null becomes "".
        return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
    }

    public void StartRecordGame()
    {
        if (!enable)
            return;
        gameRecorderProcess = new Process();
        ProcessStartInfo startInfo = new ProcessStartInfo();
        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
        startInfo.FileName = @"C:\Windows\System32\ffmpeg.exe";
        // gdigrab with title= captures the window whose title equals the product name, and fails
        // to open if none matches. The output name is fixed and relative to the working directory.
        startInfo.Arguments = "-f gdigrab " +
                " -draw_mouse 0" +
                 " -framerate 60 " +
                 " -i title=" + QuoteArgument(Application.productName) +
                 " -vf scale=iw:ih" +
                 " -vcodec libx264 -preset:v ultrafast -tune:v zerolatency Record_Game_Game.mkv";
        gameRecorderProcess.StartInfo = startInfo;
        gameRecorderProcess.Start();

        // Disable the OS cursor
        Cursor.visible = false;
    }

    public void EndRecordGame()
    {
        if (!enable)
            return;
        // Sending Ctrl+C instead of killing the process lets ffmpeg go through its own shutdown
        // and finish writing the file.
        KillNicelyCmdProg.Experiments.StopProgramByAttachingToItsConsoleAndIssuingCtrlCEvent(gameRecorderProcess);
    }

    public void SessionStart()
    {
        if (!enable)
            return;

        sessionStart = true;
        startTime = Time.realtimeSinceStartup;
        currLevelData = new LevelData();
        currSectionData = null;
        currLevelData.sessionId = System.Guid.NewGuid().ToString();
        currLevelData.playerId = SystemInfo.deviceUniqueIdentifier;
        // hh is a 12-hour field with no AM/PM marker, so UTC times twelve hours apart on the same
        // day format identically. This string prefixes both recording file names and is stored as
        // the session date.
        currLevelData.date = System.DateTime.Now.ToUniversalTime().ToString("MM_dd_yyyy-hh_mm_ss");
        Debug.Log("currLevelData.date: "+currLevelData.date);

        if (recordGame)
        {
            gameRecorderProcess = new Process();
            ProcessStartInfo gameStartInfo = new ProcessStartInfo();
            gameStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            gameStartInfo.FileName = @"C:\Windows\System32\ffmpeg.exe";
            // Half-size capture at 30 fps, unlike StartRecordGame, which records full size at 60
            // fps.
            gameStartInfo.Arguments = "-f gdigrab " +
                    " -draw_mouse 0"+
                     " -framerate 30 " +
                     " -i title=" + QuoteArgument(Application.productName) +
                     " -vf scale=iw/2:ih/2" +
                     " -vcodec libx264 -preset:v ultrafast -tune:v zerolatency " + 
                     currLevelData.date + "_Game.mkv";
            gameRecorderProcess.StartInfo = gameStartInfo;
            gameRecorderProcess.Start();
        }

        if(recordPlayer)
        {
            playerRecorderProcess = new Process();
            ProcessStartInfo playerStartInfo = new ProcessStartInfo();
            playerStartInfo.FileName = @"C:\Windows\System32\ffmpeg.exe";
            playerStartInfo.Arguments = "-f dshow -i video=" + QuoteArgument(webCamName)
            + " -vcodec libx264 " +
             " -preset:v ultrafast -tune:v zerolatency "  +
             currLevelData.date + "_Player.mkv";

            Debug.Log("startInfo.Arguments: " + playerStartInfo.Arguments);

            playerStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            playerRecorderProcess.StartInfo = playerStartInfo;
            playerRecorderProcess.Start();
        }
    }

    public void SectionStart(string name)
    {
        if (!enable)
            return;
        // Blocks are left before the next is entered, so a section is open here only if it was
        // never ended; it then keeps its name and only its start time is reset.
        if (currSectionData == null)
        {
            currSectionData = new SectionData();
            currSectionData.sectionName = name;
        }

        currSectionData.startTime = Time.realtimeSinceStartup - startTime;
    }

    public void SectionEnd()
    {
        if (!enable)
            return;
        if (currSectionData != null)
        {
            // Only closed sections reach the level data; an open section is discarded at the next
            // SectionEnd that finds none open.
            currLevelData.sectionDatas.Add(currSectionData);
        }
        
        currSectionData = null;
    }

    public void SessionEnd()
    {
        if (!enable)
            return;

        // Totals cover closed sections only. A section still open at session end is neither
        // counted nor sent.
        currLevelData.playedTime = Time.realtimeSinceStartup - startTime;
        int deathCount = 0;
        int inputCount = 0;
        foreach (SectionData sectionData in currLevelData.sectionDatas)
        {
            deathCount += sectionData.deathDatas.Count;
            inputCount += sectionData.inputDatas.Count;
        }
        currLevelData.totalDeathCount = deathCount;
        currLevelData.totalInputCount = inputCount;

        fsData data;
        _serializer.TrySerialize(typeof(LevelData), currLevelData, out data).AssertSuccessWithoutWarnings();
        string levelDataStr = fsJsonPrinter.CompressedJson(data);

        // Serialization happens before the recorders are stopped, so the coroutine already holds
        // the final JSON.
        StartCoroutine(SendDataToServer(levelDataStr));

        if (recordGame)
        {
            KillNicelyCmdProg.Experiments.StopProgramByAttachingToItsConsoleAndIssuingCtrlCEvent(gameRecorderProcess);
        }
        if (recordPlayer)
        {
            KillNicelyCmdProg.Experiments.StopProgramByAttachingToItsConsoleAndIssuingCtrlCEvent(playerRecorderProcess);
        }

        sessionStart = false;
    }

    public List<SectionData> GetSections()
    {
        if (currLevelData != null)
            return currLevelData.sectionDatas;
        return null;
    }

    public List<LevelData> GetLevelDatas()
    {
        return levelDatas;
    }

    // call this function before editor play to load specific level data
    public void LoadFiles()
    {
        Debug.Log("[LoadFiles]");
        // In the editor, old dots are cleared before reloading so repeated loads do not duplicate
        // them.
        if (!Application.isPlaying)
        {
            for (int i = this.transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(this.transform.GetChild(i).gameObject);
            }
        }

        // The path is relative to the process working directory, which in the editor is the
        // project root.
        var info = new DirectoryInfo("Assets/Resources/TestData/");
        var fileInfo = info.GetFiles("*.dat");

        persistantDatas.Clear();
        levelDatas.Clear();
        
        foreach (FileInfo file in fileInfo)
        {
            string fileContentStr = File.ReadAllText(file.FullName);

            
            fsData data = fsJsonParser.Parse(fileContentStr);
            object persistantDataObj = null;
            _serializer.TryDeserialize(data, typeof(TestingData), ref persistantDataObj).AssertSuccessWithoutWarnings();
            TestingData persistantData = (TestingData)persistantDataObj;
            persistantDatas.Add(persistantData);

            string jsonStr = persistantData.data;
            // Every backslash is removed, which turns the escaped inner level JSON back into plain
            // JSON before it is parsed.
            jsonStr = jsonStr.Replace("\\", string.Empty);
            data = fsJsonParser.Parse(jsonStr);
            _serializer.TryDeserialize(data, typeof(LevelData), ref persistantDataObj).AssertSuccessWithoutWarnings();
            levelDatas.Add((LevelData)persistantDataObj);

            LoadData((LevelData)persistantDataObj);
        }
        // generate line textures
        lineTextures.Clear();
        // Textures are rebuilt after all LoadData calls, one per entry of lineColors, the range
        // each LoadData picks colorIndex from.
        for (int i = 0; i < lineColors.Length; i++)
        {
            Texture2D tex = new Texture2D(4, 4);
            for (int x = 0; x < tex.width; x++)
            {
                for (int y = 0; y < tex.height; y++)
                {
                    tex.SetPixel(x, y, lineColors[i]);
                }
            }
            tex.Apply();
            lineTextures.Add(tex);
        }
    }

    // track player position
    void Update()
    {
        if (!enable)
            return;
        if (!sessionStart)
        {
            return;
        }

        float currTime = Time.realtimeSinceStartup;

        // The interval is in real seconds. lastTrackingTime starts at 0, so the first sample is
        // taken on the first update after SessionStart.
        if (currTime - lastTrackingTime > trackingInterval)
        {
            lastTrackingTime = currTime;
            if (GameLogicMgr.Instance.playerController != null)
            {
                TrackPos(GameLogicMgr.Instance.playerController.GetGO().transform.position, true);
            }
        }
    }

    private float lastTrackingTime = 0;

    /// <summary>
    /// Builds one child object per level holding the death, input and track dots of all its
    /// sections. All dots start inactive, and CheckSectionData turns on the ones inside the chosen
    /// time window.
    /// </summary>
    public void LoadData(LevelData currLevelData)
    {
        if (currLevelData == null)
            return;

        whiteDotPrefab = Resources.Load<GameObject>("TestingAnalytics/textDot");
        dirLeftDotPrefab = Resources.Load<GameObject>("TestingAnalytics/dirLeftDot");
        dirRightDotPrefab = Resources.Load<GameObject>("TestingAnalytics/dirRightDot");
        buttonDotPrefab = Resources.Load<GameObject>("TestingAnalytics/buttonDot");
        lineTexture = Resources.Load<Texture2D>("TestingAnalytics/line_black");

        currDate = currLevelData.date;
        currPlayer = currLevelData.playerId;

        int deathTimes = 0;
        int inputTimes = 0;

        currLevelData.name = currLevelData.playerId + currLevelData.date;
        currLevelData.name = currLevelData.name.GetHashCode().ToString();
        GameObject levelGo = new GameObject(currLevelData.name);
        levelGo.transform.parent = this.transform;

        foreach (SectionData sectionData in currLevelData.sectionDatas)
        {
            deathTimes += sectionData.deathDatas.Count;
            inputTimes += sectionData.inputDatas.Count;

            for (int i = 0; i < sectionData.deathDatas.Count; i++)
            {
                GameObject whiteDot = UnityEngine.Object.Instantiate(whiteDotPrefab);
                // Dot names encode the timestamp rounded to two decimals, e.g. 12.3456 gives
                // "Sec_death_12.35". The lookups rebuild the same string, so two events within the
                // same 0.01 s share a name and FindChild returns the first one.
                whiteDot.name = sectionData.sectionName + "_death_" + Math.Round(sectionData.deathDatas[i].timestamp, 2);
                whiteDot.transform.parent = levelGo.transform;
                whiteDot.transform.position = sectionData.deathDatas[i].pos;
                whiteDot.GetComponent<SpriteRenderer>().color = Color.red;
                whiteDot.GetComponent<AnalyticsDot>().text.text = Math.Round(sectionData.deathDatas[i].timestamp, 2).ToString();
                whiteDot.GetComponent<AnalyticsDot>().sectionData = sectionData;
                whiteDot.SetActive(false);
            }

            for (int i = 0; i < sectionData.inputDatas.Count; i++)
            {
                GameObject inputDot = null;
                // A, D and J have their own prefabs; other keys get the plain dot.
                if (sectionData.inputDatas[i].type == KeyCode.A.ToString())
                {
                    inputDot = UnityEngine.Object.Instantiate(dirLeftDotPrefab);
                }
                else if (sectionData.inputDatas[i].type == KeyCode.D.ToString())
                {
                    inputDot = UnityEngine.Object.Instantiate(dirRightDotPrefab);
                }
                else if (sectionData.inputDatas[i].type == KeyCode.J.ToString())
                {
                    inputDot = UnityEngine.Object.Instantiate(buttonDotPrefab);
                }
                else
                {
                    inputDot = UnityEngine.Object.Instantiate(whiteDotPrefab);
                }

                inputDot.name = sectionData.sectionName + "_input_" + Math.Round(sectionData.inputDatas[i].timestamp, 2);
                inputDot.transform.parent = levelGo.transform;
                inputDot.transform.position = sectionData.inputDatas[i].pos;
                inputDot.GetComponent<SpriteRenderer>().color = Color.blue;
                inputDot.GetComponent<AnalyticsDot>().text.text = Math.Round(sectionData.inputDatas[i].timestamp, 2).ToString();
                inputDot.GetComponent<AnalyticsDot>().sectionData = sectionData;
                inputDot.SetActive(false);
            }

            // add none triggered track dot
            for (int i = 0; i < sectionData.trackDatas.Count; i++)
            {
                GameObject blackDot = UnityEngine.Object.Instantiate(whiteDotPrefab);
                blackDot.name = sectionData.sectionName + "_track_" + Math.Round(sectionData.trackDatas[i].timestamp, 2);
                blackDot.transform.parent = levelGo.transform;
                blackDot.transform.position = sectionData.trackDatas[i].pos;
                blackDot.transform.localScale = new Vector2(0.5f, 0.5f);
                blackDot.GetComponent<SpriteRenderer>().color = Color.black;
                blackDot.GetComponent<AnalyticsDot>().text.text = Math.Round(sectionData.trackDatas[i].timestamp, 2).ToString();
                blackDot.GetComponent<AnalyticsDot>().text.transform.localScale = new Vector2(1.6f, 1.6f);

                blackDot.GetComponent<AnalyticsDot>().sectionData = sectionData;

                blackDot.SetActive(false);
            }

        }

        totalDeath = deathTimes;
        totalInputTimes = inputTimes;
        totalPlayedTime = currLevelData.playedTime;

        // set player's own color
        currLevelData.colorIndex = UnityEngine.Random.Range(0, lineColors.Length);
    }

    public void DrawLine()
    {
        if (!enable)
            return;
        if (!Application.isPlaying)
        {
            // draw visible lines
            foreach (LevelData levelData in levelDatas)
            {
                if (levelData == null)
                    continue;

                foreach (SectionData uData in levelData.sectionDatas)
                {
                    GameObject levelGo = transform.FindChild(levelData.name).gameObject;
                    if (levelGo == null)
                        continue;
                    if (!levelGo.activeSelf)
                        continue;
                    int i = 0;
                    foreach (TrackData trackData in uData.trackDatas)
                    {
                        Transform iTm = levelGo.transform.FindChild(uData.sectionName + "_track_" + Math.Round(trackData.timestamp, 2));
                        if (iTm == null)
                        {
                            continue;
                        }

                        GameObject iGo = iTm.gameObject;
                        if (iGo.activeSelf)
                        {
                            TrackData trackData1 = null;
                            if (i < uData.trackDatas.Count - 1)
                            {
                                trackData1 = uData.trackDatas[i + 1];
                                GameObject iGo1 = levelGo.transform.FindChild(uData.sectionName + "_track_" + Math.Round(trackData1.timestamp, 2)).gameObject;
                                if (iGo1.activeSelf)
                                {
                                    Vector3[] positions = { iGo.transform.position, iGo1.transform.position };
                                }
                            }
                        }

                        i++;
                    }
                }
            }
        }
    }

    public void GenerateAnimation()
    {
        if (!enable)
            return;
        // Every clip curve is cleared, then keys from all shown levels are merged into one x and
        // one y curve.
        if (!Application.isPlaying)
        {
            // initialize clip
            clip.ClearCurves();

            AnimationCurve xCurve = new AnimationCurve();
            AnimationCurve yCurve = new AnimationCurve();

            foreach (LevelData levelData in levelDatas)
            {
                if (levelData == null || !levelData.show)
                    continue;

                if (levelData != null)
                {
                    foreach (SectionData uData in levelData.sectionDatas)
                    {
                        GameObject levelGo = transform.FindChild(levelData.name).gameObject;
                        if (!levelGo.activeSelf)
                            continue;
                        foreach (InputData inputData in uData.inputDatas)
                        {
                            GameObject iGo = levelGo.transform.FindChild(uData.sectionName + "_input_" + Math.Round(inputData.timestamp, 2)).gameObject;
                            Transform iTm = iGo.transform;

                            // Key times are relative to the window start. With a window of 5 to
                            // 15, an input at 7.2 becomes a key at 2.2.
                            if ((inputData.timestamp >= animationBeginTime) && (inputData.timestamp <= animationEndTime))
                            {
                                // Inputs are keyed before track points. AnimationCurve.AddKey does
                                // not add a second key at an existing time, so the hidden track
                                // point recorded with each input is skipped.
                                xCurve.AddKey(inputData.timestamp - animationBeginTime, iTm.position.x);
                                yCurve.AddKey(inputData.timestamp - animationBeginTime, iTm.position.y);
                            }
                        }

                        foreach (TrackData trackData in uData.trackDatas)
                        {
                            Transform iTm = levelGo.transform.FindChild(uData.sectionName + "_track_" + Math.Round(trackData.timestamp, 2));
                            if (iTm == null)
                            {
                                continue;
                            }

                            if ((trackData.timestamp >= animationBeginTime) && (trackData.timestamp <= animationEndTime))
                            {
                                xCurve.AddKey(trackData.timestamp - animationBeginTime, iTm.position.x);
                                yCurve.AddKey(trackData.timestamp - animationBeginTime, iTm.position.y);
                            }
                        }
                    }
                }
            }

            // The empty path binds the curves to the Transform of the object that plays the clip.
            clip.SetCurve("", typeof(Transform), "localPosition.x", xCurve);
            clip.SetCurve("", typeof(Transform), "localPosition.y", yCurve);
        }
    }

    public void CheckSectionData()
    {
        if (!enable)
            return;
        if (!Application.isPlaying)
        {
            foreach (LevelData levelData in levelDatas)
            {
                if (levelData == null)
                    continue;
                // Levels are shown or hidden first, so the activeSelf checks below see the current
                // show flag. A missing child ends the whole method.
                foreach (SectionData sectionData in levelData.sectionDatas)
                {
                    GameObject levelGo = transform.FindChild(levelData.name).gameObject;
                    if (levelGo == null)
                        return;
                    levelGo.SetActive(levelData.show);
                }
                foreach (SectionData uData in levelData.sectionDatas)
                {
                    GameObject levelGo = transform.FindChild(levelData.name).gameObject;
                    if (levelGo.activeSelf)
                    {
                        int i = 0;
                        foreach (DeathData deathData in uData.deathDatas)
                        {

                            GameObject iGo = levelGo.transform.FindChild(uData.sectionName + "_death_" + Math.Round(deathData.timestamp, 2)).gameObject;
                            // The window is open at both ends. With a start of 10 and a length of
                            // 5, only timestamps strictly between 10 and 15 show.
                            if (showDeathData && (currSectionStartTime < deathData.timestamp) && (currSectionStartTime + showTimeLength > deathData.timestamp))
                            {
                                iGo.SetActive(true);
                                iGo.GetComponent<AnalyticsDot>().text.gameObject.SetActive(showTimestamp);
                            }
                            else
                            {
                                iGo.SetActive(false);
                            }
                            i++;
                        }
                        i = 0;
                        foreach (InputData inputData in uData.inputDatas)
                        {
                            GameObject iGo = levelGo.transform.FindChild(uData.sectionName + "_input_" + Math.Round(inputData.timestamp, 2)).gameObject;
                            if (showInputData && (currSectionStartTime < inputData.timestamp) && (currSectionStartTime + showTimeLength > inputData.timestamp))
                            {
                                iGo.SetActive(true);
                                iGo.GetComponent<AnalyticsDot>().text.gameObject.SetActive(showTimestamp);
                            }
                            else
                            {
                                iGo.SetActive(false);
                            }
                            i++;
                        }
                        i = 0;
                        foreach (TrackData trackData in uData.trackDatas)
                        {
                            Transform iTm = levelGo.transform.FindChild(uData.sectionName + "_track_" + Math.Round(trackData.timestamp, 2));
                            if (iTm == null)
                            {
                                continue;
                            }

                            GameObject iGo = iTm.gameObject;
                            if (showTrackData && (currSectionStartTime < trackData.timestamp) && (currSectionStartTime + showTimeLength > trackData.timestamp))
                            {
                                iGo.SetActive(true);
                                iGo.GetComponent<AnalyticsDot>().text.gameObject.SetActive(showTimestamp);

                                iGo.GetComponent<AnalyticsDot>().Show(trackData.show);
                            }
                            else
                            {
                                iGo.SetActive(false);
                            }
                            i++;
                        }
                    }
                }
            }
        }
    }
}
