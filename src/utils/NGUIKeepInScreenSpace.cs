/*
 * Moves a UI widget back inside the visible screen, keeping the given padding, each time its
 * object is enabled. Screen size is converted to UI units using the UIRoot's active height. The
 * widget's bounds are measured relative to the UI camera, whose origin is treated as the screen
 * centre. Right and bottom edges are corrected before left and top, so a widget larger than the
 * screen ends up aligned to the left and top edges.
 */
using UnityEngine;

namespace utils
{
    public class NGUIKeepInScreenSpace : MonoBehaviour
    {
        public float PaddingX = 10f;
        public float PaddingY = 10f;

        public void OnEnable()
        {
            keepInScreenSpace();
        }

        public void keepInScreenSpace()
        {
			UIRoot ui_root = GameObject.FindObjectOfType<UIRoot>();
			UICamera ui_camera = ui_root.GetComponentInChildren<UICamera>();
            // Example: an activeHeight of 720 on a 1920×1080 screen gives a ratio of 0.667, so the
            // screen spans 1280×720 UI units. The side edges then sit 640 units from the centre
            // and the top and bottom edges 360.
            float ratio = (float)ui_root.activeHeight / (float)Screen.height;
			float screenWidth = Mathf.Ceil(Screen.width * ratio);
            float screenHeight = Mathf.Ceil(Screen.height * ratio);

            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(ui_camera.transform, gameObject.transform);

            // On that screen, a bounds.max.x of 700 with padding 10 gives 70, so the widget moves
            // 70 units left.
            float cornerPos = PaddingX + bounds.max.x - screenWidth * 0.5f;
            if (cornerPos > 0)
            {
                Vector3 pos = gameObject.transform.localPosition;
                pos.x -= cornerPos;
                gameObject.transform.localPosition = pos;
            }

            // This is negative when the left edge is closer than PaddingX to the screen's left
            // side, and subtracting it moves the widget right.
            cornerPos = bounds.min.x - PaddingX + screenWidth * 0.5f;
            if (cornerPos < 0)
            {
                Vector3 pos = gameObject.transform.localPosition;
                pos.x -= cornerPos;
                gameObject.transform.localPosition = pos;
            }

            cornerPos = bounds.min.y - PaddingY + screenHeight * 0.5f;
            if (cornerPos < 0)
            {
                Vector3 pos = gameObject.transform.localPosition;
                pos.y -= cornerPos;
                gameObject.transform.localPosition = pos;
            }

            cornerPos = PaddingY + bounds.max.y - screenHeight * 0.5f;
            if (cornerPos > 0)
            {
                Vector3 pos = gameObject.transform.localPosition;
                pos.y -= cornerPos;
                gameObject.transform.localPosition = pos;
            }
        }
    }
}
