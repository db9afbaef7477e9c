/*
 * Captures a rectangle of the rendered screen to a PNG in persistent storage and, on Android,
 * offers it through the system share chooser with a message and subject. ShareScreenshot only
 * starts a coroutine, which waits for the end of the frame so ReadPixels reads the finished image.
 * On other platforms the file is written but nothing is shared.
 */
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Shares a screenshot of part of the screen through the phone's share sheet.
/// </summary>
public class NativeShare : MonoBehaviour
{
    private const string _fileName = "Share.png";

    /// <summary>
    /// Sharing is there where the share sheet opens: Android.
    /// </summary>
    public bool ShareEnabled()
    {
        return Application.platform == RuntimePlatform.Android;
    }

    /// <summary>
    /// At the end of the frame, captures the screen under area (its corners times scale) and shares it.
    /// </summary>
    public void ShareScreenshot(string message, string subject, RectTransform area, float scale)
    {
        StartCoroutine(CaptureAndShare(message, subject, area, scale));
    }

    private IEnumerator CaptureAndShare(string message, string subject, RectTransform area, float scale)
    {
        yield return new WaitForEndOfFrame();

        Vector3[] corners = new Vector3[4];
        area.GetWorldCorners(corners);
        // GetWorldCorners gives bottom-left first and top-right third, and scale turns their units
        // into pixels. Corners (10, 20) and (110, 70) at scale 2 give x 20, y 40, width 200,
        // height 100.
        int x = Mathf.RoundToInt(corners[0].x * scale);
        int y = Mathf.RoundToInt(corners[0].y * scale);
        int width = Mathf.RoundToInt((corners[2].x - corners[0].x) * scale);
        int height = Mathf.RoundToInt((corners[2].y - corners[0].y) * scale);

        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(x, y, width, height), 0, 0);
        texture.Apply();
        string path = Path.Combine(Application.persistentDataPath, _fileName);
        // Every share overwrites the same file, Share.png.
        File.WriteAllBytes(path, texture.EncodeToPNG());
        // Only the PNG bytes are needed after this, so the texture is freed at once.
        Destroy(texture);

        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent"))
            using (AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent"))
            using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                intent.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
                intent.Call<AndroidJavaObject>("setType", "image/png");
                AndroidJavaObject uri = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + path);
                intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uri);
                intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), message);
                intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
                // The chooser lets the user pick the receiving app, titled with subject, and it is
                // started from Unity's current activity.
                AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, subject);
                AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call("startActivity", chooser);
            }
        }
    }
}
