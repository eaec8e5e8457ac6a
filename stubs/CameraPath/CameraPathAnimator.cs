// Stand-in for the Camera Path Animator plugin's CameraPathAnimator, which moves a camera along
// an authored path. Paths come with the art, which is not here, so playing moves nothing.
using UnityEngine;

public class CameraPathAnimator : MonoBehaviour
{
    public void Play()
    {
    }

    /// <summary>Jumps to a point of the path, 0 its start and 1 its end.</summary>
    public void Seek(float value)
    {
    }
}
