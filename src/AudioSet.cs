/*
 * Serializable record linking a clip to its AudioSource, index, name and playing flag.
 */
using UnityEngine;

[System.Serializable]
public class AudioSet
{
    public int index;
    public string name;
    public AudioClip clip;
    public AudioSource audioSource;
    public bool playing;
} 
