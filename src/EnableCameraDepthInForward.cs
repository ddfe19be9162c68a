using UnityEngine;

// This script makes its camera always render a _CameraDepthTexture.
[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour
{
    void Start()
    {
        Set();
    }

    /// <summary>
    /// Only switches on depth when no mode is set, leaving any existing mode untouched.
    /// </summary>
    void Set()
    {
        // Enable _CameraDepthTexture.
        if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None)
            GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
    }
}
