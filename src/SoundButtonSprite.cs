/*
 * Keeps the mute and unmute sprites in a static instance set on Awake.
 */
using UnityEngine;

public class SoundButtonSprite : MonoBehaviour
{
    public static SoundButtonSprite instance;

    public Sprite muteSprite;
    public Sprite unmuteSprite;

    void Awake()
    {
        instance = this;
    }
}
