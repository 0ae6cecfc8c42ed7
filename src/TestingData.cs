using UnityEngine;

/// <summary>
/// Data struct for simple data recording
/// </summary>
public class TestingData
{
    public string platform;
    public string playerId;
    public string playAtDateTime;
    public string version;
    public string data;
    public string tag; //play length
}

/// <summary>
/// WASD key input data struct
/// </summary>
public class InputData
{
    public Vector3 pos;  //position
    public float timestamp; //timestamp
    public string type;  //input type
    public InputData(Vector3 pos, float timestamp, string type)
    {
            this.pos = pos;
            this.timestamp = timestamp;
            this.type = type;
    }
}

/// <summary>
/// Player's trajector data struct
/// </summary>
public class TrackData
{
    public Vector3 pos; //position
    public float timestamp; //timestamp
    public bool show;   //show marking
    public TrackData(Vector3 pos, float timestamp, bool show)
    {
        this.pos = pos;
        this.timestamp = timestamp;
        this.show = show;
    }
}

/// <summary>
/// Death data struct
/// </summary>
public class DeathData
{
    public Vector3 pos; //position
    public float timestamp; //timestamp
    public DeathData(Vector3 pos, float timestamp)
    {
        this.pos = pos;
        this.timestamp = timestamp;
    }
}

/// <summary>
/// A total data struct for a whole game level
/// </summary>
public class LevelData
{
    public string playerId; //playerid
    public string sessionId;    //session id
    public string date; //play date
    public float startTime; //start playing timestamp
    public float playedTime;    //played time
    /// <summary>
    /// These totals are plain fields, not counted from sectionDatas, so code adding death or input
    /// records must raise them too.
    /// </summary>
    public int totalDeathCount;     //total number of death times
    public int totalInputCount;     //total number of input times
    public string name; //level name
    /// <summary>
    /// New levels start visible, so leaving show unset keeps a level shown.
    /// </summary>
    public bool show = true;
    public int colorIndex;
    public System.Collections.Generic.List<SectionData> sectionDatas;  //divided by each section

    /// <summary>
    /// The list is created here so sections can be added at once; a new level has zero sections,
    /// not null.
    /// </summary>
    public LevelData()
    {
            sectionDatas = new System.Collections.Generic.List<SectionData>();
    }
}

/// <summary>
/// A serction data struct, 
/// All info like scene, level, checkpoint, one checkpoint have multiple section data
/// </summary>
public class SectionData
{
    public string sectionName;  //section name
    public System.Collections.Generic.List<DeathData> deathDatas;   //all death records
    public System.Collections.Generic.List<InputData> inputDatas;   //all input records
    public System.Collections.Generic.List<TrackData> trackDatas;   //all trajectory records
    public float startTime; //start timestamp
    /// <summary>
    /// Sections start visible like levels.
    /// </summary>
    public bool show = true;

    /// <summary>
    /// All three lists start empty rather than null, so a section with no deaths, inputs or moves
    /// can still be iterated without a null check.
    /// </summary>
    public SectionData()
    {
            deathDatas = new System.Collections.Generic.List<DeathData>();
            inputDatas = new System.Collections.Generic.List<InputData>();
            trackDatas = new System.Collections.Generic.List<TrackData>();
    }
}
