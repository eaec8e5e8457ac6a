// Stand-in for the Camera Path Animator plugin's CameraPathAnimator, which moves a camera along
// an authored path. Paths come with the art, which is not here: a played path is blank, so it
// reaches its end at the next frame and reports it (AnimationFinishedEvent). The path's own event
// points are the art's data.
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
    public delegate void AnimationFinishedEventHandler();

    public event AnimationFinishedEventHandler AnimationFinishedEvent;

    bool playing;

    /// <summary>How far along the path the camera is, 0 its start and 1 its end.</summary>
    public float percentage { get; private set; }

    public bool isPlaying
    {
        get { return playing; }
    }

    public void Play()
    {
        playing = true;
    }

    /// <summary>Jumps to a point of the path, 0 its start and 1 its end.</summary>
    public void Seek(float value)
    {
        percentage = value;
    }

    protected void Update()
    {
        if (!playing) return;
        playing = false;
        percentage = 1;
        if (AnimationFinishedEvent != null) AnimationFinishedEvent();
    }
}
