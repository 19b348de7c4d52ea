// Stand-in for the HSVPicker colour picker: choosing a colour sets the preview image that the
// scene links to it (the settings screen saves the colour from that image).
using UnityEngine;
using UnityEngine.UI;

public class HSVPicker : MonoBehaviour
{
    [SerializeField]
    private Image mPreviewImage;

    // Called with the starting colour, and when the player picks a colour
    public void AssignColor(Color color)
    {
        mPreviewImage.color = color;
    }
}
