/*
 * Pauses its AudioSource while the active scene's build index differs from foneAudioLevel and
 * resumes it on return, but only if it was playing when paused.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RestartFonAudio : MonoBehaviour 
{
    private AudioSource _audio;
    private bool _statePause;
    private bool _statePrevPlaying;
    private Scene _activeScene;

    public int foneAudioLevel = 1;

    void Awake()
    {
        _audio = GetComponent<AudioSource>();
        _statePause = false;
        _statePrevPlaying = false;
    }

    void Update()
    {
        // Until an AudioSource is found, the lookup is retried each frame and nothing else runs
        // that frame.
        if (_audio == null)
        {
            _audio = GetComponent<AudioSource>();
            return;
        }

        _activeScene = SceneManager.GetActiveScene();

        // _statePause makes each pause or resume fire once rather than every frame.
        if (!_statePause && foneAudioLevel != _activeScene.buildIndex)
        {
            _statePause = true;
            _statePrevPlaying = _audio.isPlaying;
            _audio.Pause();


        }
        else
        {
            if(_statePause && foneAudioLevel == _activeScene.buildIndex)
            {
                _statePause = false;
                if(_statePrevPlaying)
                {
                    _audio.Play();
                }
            }
        }
    }
}
