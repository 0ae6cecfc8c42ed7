/*
 * Loads all conversations from a JSON resource into a name-keyed table and hands out the sentences
 * of one selected conversation. SetSection must be called before Next, and Next returns sentences
 * until the sequence is used up and then null. Reset rewinds the current sequence without changing
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using SmartLocalization;

[Serializable]
public class ConversationSeq
{
	/// <summary>
	/// The converter makes the enum read from and write to JSON as its name, not as a number.
	/// </summary>
	[JsonConverter (typeof(StringEnumConverter))]
	public enum SeqType{Index,Random,Choice}

	public SeqType type;
	public List<Sentence> contents;
    public string choices;
	public TalkBox.TalkboxType talkboxType;

}

[Serializable]
public class SentenceEvent
{
	[JsonConverter (typeof(StringEnumConverter))]
	public enum SentenceEventType
	{
		STOPINPUT = 0,
		ENABLEINPUT = 1,
		PLAYSFX=2,
		PLAYMUSIC = 3,
        OPTION = 4,
        SETNEXT = 5,
        CHANGEOPTION = 6,
        ENABLETIPS = 7,
        SENDMESSAGE = 8,
        CHANGESTATE = 9,  
	}
	public SentenceEventType eventType;
	/// <summary>
	/// Values come from JSON deserialization, so their runtime types depend on the JSON.
	/// </summary>
	public Dictionary<string,object> parameters;
}

[Serializable]
public class Sentence{

    public string content;
    public string localizedID;
    /// <summary>
    /// The text is looked up again on every read, so it follows the current language.
    /// </summary>
    public string LocalizedContent
    {
        get {
            return LanguageManager.Instance.GetTextValue(localizedID);
        }
    }
    public bool needInput;

    public float fadeinTime;

    public float fadeoutTime;

    public float fadeoutEndValue;

    public float showTime;

    public List<SentenceEvent> sentenceEndEvent;

    public List<SentenceEvent> sentenceStartEvent;

	public List<SentenceEvent> sentenceFocusEvent;

}

public class MessageStream : MonoBehaviour {

	private Dictionary<string,ConversationSeq> dataBase;
	private ConversationSeq currConversationSeq;
	private List<Sentence> currStream;
	private int currIndex;

	void Awake () {
        TextAsset t = Resources.Load<TextAsset>("Conversation/conversation");
        if (t != null)
            dataBase = JsonConvert.DeserializeObject<Dictionary<string, ConversationSeq>>(t.text);
        if (dataBase == null)
            Debug.LogError("MessageStream Database not initialized!");
	}

	public void SetSection(string name) {
		// The missing name is only logged, and the lookup below still runs.
		if(!dataBase.ContainsKey(name)) {
			Debug.LogError("Conversation not found! name: " + name);
		}

		currConversationSeq = dataBase[name];
		currStream = currConversationSeq.contents;
		currIndex = 0;
	}

	public void Reset() {
		currIndex = 0;
	}

	public ConversationSeq CurrSeq {
		get {
			return currConversationSeq;
		}
	}

	public Sentence Next() {
		// With three sentences in Index or Choice mode, calls return items 0, 1 and 2 and then
		// null; an empty list gives null at once.
		if(currIndex <= currStream.Count - 1) {
			Sentence sentence = null;
			if(currConversationSeq.type == ConversationSeq.SeqType.Index
				|| currConversationSeq.type == ConversationSeq.SeqType.Choice) {
				sentence = currStream[currIndex];
				currIndex ++;
			} else if(currConversationSeq.type == ConversationSeq.SeqType.Random) {
				var index = UnityEngine.Random.Range(0,currStream.Count);
				sentence = currStream[index];

				// Random mode gives one random sentence and then marks the sequence as used up, so
				// later calls return null until Reset or SetSection.
				currIndex = currStream.Count;
			}

			return sentence;
		}

		return null;
	}
}
