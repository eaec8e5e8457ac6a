// Stand-in for the Camera Path Animator plugin's CameraPathAnimator, which moves a camera along
// an authored path. Paths come with the art, which is not here: a path is blank, so playing it or
// jumping along it moves nothing. The path's own event points are the art's data.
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
