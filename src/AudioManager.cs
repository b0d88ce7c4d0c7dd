using UnityEngine;

namespace VALRINIA.BlockTower
{
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager instance;

        [Header("Block Placement")]
        public AudioClip GroundBlockPlacement;
        public AudioClip NormalBlockPlacement;
        public AudioClip GoodBlockPlacement;
        public AudioClip PerfectBlockPlacement;
        public AudioClip BadBlockPlacement;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Starts the music on this object's AudioSource.
        /// </summary>
        public void Initialize()
        {
            AudioSource music = GetComponent<AudioSource>();
            if (music != null)
            {
                music.Play();
            }
        }

        /// <summary>
        /// Plays the clip at a point in the world; a missing clip plays nothing.
        /// </summary>
        public void Play3DSoundFX(AudioClip clip, Vector3 position)
        {
            if (clip != null)
            {
                AudioSource.PlayClipAtPoint(clip, position);
            }
        }
    }
}
