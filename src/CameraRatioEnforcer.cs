/*
 * Each frame, shrinks the camera viewport to the largest whole-number multiple of the GameUI base
 * size that fits the screen, centres it, then places the camera's starting rect inside that area.
 */
using UnityEngine;

public class CameraRatioEnforcer : MonoBehaviour
{
    private Rect m_originalRect;

    void Start()
    {
        m_originalRect = camera.rect;
        SetViewport();
    }

    void Update()
    {
        SetViewport();
    }

    [ContextMenu("Set Viewport")]
    void SetViewport()
    {
        int ratioX = Screen.width / (int)GameUI.ScreenWidth;
        int ratioY = Screen.height / (int)GameUI.ScreenHeight;
        // With a 320x240 base on a 1366x768 screen the factors are 4 and 3, so 3 wins and the area
        // is 960x720; a screen smaller than the base gives 0 and an empty viewport.
        int height = Mathf.Min(ratioX, ratioY);

        float normW = (GameUI.ScreenWidth * height) / Screen.width;
        float normH = (GameUI.ScreenHeight * height) / Screen.height;
        float normX = (1.0f - normW) * 0.5f;
        float normY = (1.0f - normH) * 0.5f;

        int requestedPixelX = (int)(normX * Screen.width);
        // Rounds the margin down to an even pixel count, so a 203-pixel margin becomes 202.
        requestedPixelX -= requestedPixelX % 2;
        normX = (float)requestedPixelX / Screen.width;
        int requestedPixelY = (int)(normY * Screen.height);
        requestedPixelY -= requestedPixelY % 2;
        normY = (float)requestedPixelY / Screen.height;

        normX += m_originalRect.x * normW;
        normY += m_originalRect.y * normH;
        normW *= m_originalRect.width;
        normH *= m_originalRect.height;

        camera.rect = new Rect(normX, normY, normW, normH);
    }
}
