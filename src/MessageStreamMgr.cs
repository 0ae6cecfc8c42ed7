/*
 * Lazily finds the scene's MessageStreamMgr and exposes the MessageStream found on it or its
 * children during Awake.
 */
using UnityEngine;

public class MessageStreamMgr : MonoBehaviour {
    // singleton
    private static MessageStreamMgr _instance = null;

    // message stream
    private MessageStream ms;

    //==================================================================
    // properties and methods
    //==================================================================
    public static MessageStreamMgr Instance
    {
        get
        {
            // Searches only while the cached reference is null, so with no manager in the scene
            // every access searches again and returns null.
            if (_instance == null)
                _instance = (MessageStreamMgr)FindObjectOfType(typeof(MessageStreamMgr));
            
            return _instance;
        }
    }
	void Awake () 
    {
        ms = this.GetComponentInChildren<MessageStream>();

        // GetMessageStream then returns null, so callers must check it.
        if (ms == null)
        {
            Debug.LogError("message stream not found in children!");
        }
    }
    public MessageStream GetMessageStream()
    {
        return ms;
    }
}
