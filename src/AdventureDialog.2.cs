using UnityEngine;

public class AdventureDialog : MonoBehaviour
{
    public string Title = "Title";
    public string Text = "This is some text for the default message.";

    public delegate void DoneCallback(string result);
    public DoneCallback OnDone;

    GUIStyle m_titleStyle;
    GUIStyle m_messageStyle;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnGUI()
    {
        // Styles are built lazily inside OnGUI because GUI.skin can only be read during a GUI
        // call.
        if (null == m_titleStyle)
        {
            m_titleStyle = new GUIStyle(GUI.skin.label);
            m_titleStyle.alignment = TextAnchor.UpperCenter;
            m_titleStyle.wordWrap = true;
            m_titleStyle.fontSize = 18;
        }

        if (null == m_messageStyle)
        {
            m_messageStyle = new GUIStyle(GUI.skin.label);
            m_messageStyle.alignment = TextAnchor.UpperCenter;
            m_messageStyle.wordWrap = true;
        }

        // The panel is sized for a 320x240 screen with a 16 pixel margin on each side.
        GUILayout.BeginArea(new Rect(16, 16, 320 - 32, 240 - 32), GUI.skin.window);
        GUILayout.Label(Title, m_titleStyle);
        GUILayout.Space(16);
        GUILayout.Label(Text, m_messageStyle);
        GUILayout.FlexibleSpace();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("OK"))
        {
            Done("OK");
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }

    private void Done(string result)
    {
        // The dialog is released from the game before the callback runs, so the callback may open
        // another dialog.
        Game.EndInteractiveDialog();
        if (null != OnDone)
        {
            OnDone(result);
        }

        // The dialog destroys itself after reporting, so each instance answers once.
        Destroy(gameObject);
    }
}
