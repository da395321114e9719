/*
 * Plays voice clips by string key and index through a growing pool of AudioSources on this object.
 * Awake turns the inspector list into a lookup and adds the first source. PlayAudio reuses any
 * idle source, or adds another when all are busy, so overlapping prompts play together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class VoiceBroadcastController : MonoBehaviour
{
    [System.Serializable]
    public class AudioData
    {
        public string key;
        public List<AudioClip> clips;
    }

    public List<AudioData> audioDatas = new();
    private Dictionary<string, List<AudioClip>> audioDict;
    public AudioMixerGroup audioMixerGroup;
    public List<AudioSource> audioSources = new();

    void Awake()
    {
        audioDict = new Dictionary<string, List<AudioClip>>();
        foreach (AudioData data in audioDatas)
        {
            // With duplicate keys the first entry wins and later ones are ignored.
            if (!audioDict.ContainsKey(data.key))
            {
                audioDict.Add(data.key, data.clips);
            }
        }

        AddNewAudioSource();
    }

    private void AddNewAudioSource()
    {
        AudioSource newAudioSource = gameObject.AddComponent<AudioSource>();
        newAudioSource.playOnAwake = false;
        newAudioSource.outputAudioMixerGroup = audioMixerGroup;
        // Sources keep playing while the AudioListener is paused, and each routes through
        // audioMixerGroup.
        newAudioSource.ignoreListenerPause = true;
        audioSources.Add(newAudioSource);
    }

    public void PlayAudio(string key,int index = 0)
    {
        // 判断是否存在音频
        if (!audioDict.ContainsKey(key))
        {
            Debug.LogWarning("找不到音频索引: "+key);
            return;
        }

        List<AudioClip> list = audioDict[key];
        // 判断数组长度是否超出
        if (index < 0 || index >= list.Count)
        {
            Debug.LogWarning(string.Format("索引 {0} 超出链表范围",index));
            return;
        }
        
        // 查找可以播放的 AudioSource
        AudioSource targetSource = null;
        foreach (var source in audioSources)
        {
            if (!source.isPlaying)
            {
                targetSource = source;
                break;
            }
        }
        
        

        // 如果所有 AudioSource 都在播放，创建一个新的 AudioSource
        if (targetSource == null)
        {
            AddNewAudioSource();
            
            // The new source is the last one added to the list. Sources are never removed, so the
            // pool keeps its largest size.
            targetSource = audioSources[audioSources.Count - 1];
        };
        
        targetSource.clip = list[index];
        targetSource.Play();
    }
}
