/*
 * Awake activates the assigned UI root if one is set, then destroys its own GameObject; the static
 * properties give the screen width and whether it exceeds the HD large-screen width.
 */
using UnityEngine;

public class CheckResolution : MonoBehaviour
{
    public const int k_nSDLargeScreenWidth = 1080;
    public const int k_nHDLargeScreenWidth = 1440;

    [SerializeField]
    private UIZalnoviaRoot mRoot;

    public static int ScreenWidth
    {
        get { return Screen.width; }
    }
    public static bool UseLargeScreenSettings
    {
        get { return (ScreenWidth > k_nHDLargeScreenWidth); }
    }

    void Awake()
    {
        if(mRoot != null)
        {            
            mRoot.gameObject.SetActive(true);
        }

        Destroy(this.gameObject);
    }
}
