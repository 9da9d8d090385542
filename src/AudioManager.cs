using UnityEngine;

/// <summary>
/// Plays the game's clips by name: Click, Move, Merge, Eliminate, Unlock, Achieve1, Achieve2,
/// AllComplete, Clear and Theme.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioClip[] clips;

    AudioSource audioSource;

    void Awake()
    {
        Instance = this;
        audioSource = GetComponent<AudioSource>();
    }

    public void PlaySound(string name)
    {
        AudioClip clip = System.Array.Find(clips, c => c.name == name);
        if (clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }
}
