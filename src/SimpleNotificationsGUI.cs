using UnityEngine;

public partial class SimpleNotifications
{
    /// <summary>
    /// Lists the notifications at the bottom left, above the chat line, newest last. Clicking a
    /// clickable one scrolls the view to its WorldPos.
    /// </summary>
    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(10f, 10f, 500f, Screen.height - 20f - UI.SimpleLayout.BottomOffset));
        GUILayout.FlexibleSpace();
        for (int i = 0; i < Notifications.Count; i++)
        {
            if (!Notifications[i].Clickable)
                GUILayout.Label(Notifications[i].Message);
            else if (GUILayout.Button(Notifications[i].Message, GUI.skin.label))
                ViewportController.Instance.ScrollTo(Notifications[i].WorldPos);
        }
        GUILayout.EndArea();
    }
}
