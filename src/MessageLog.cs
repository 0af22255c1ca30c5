/*
 * Keeps a single on-screen message log and an optional centered status line. Messages are
 * timestamped when added, fade out after FadeStart seconds, and are removed in Update once they
 * are Lifetime seconds old. OnGUI stacks them upward from Position.
 */
using UnityEngine;

using System.Collections.Generic;

public class MessageLog : MonoBehaviour
{
	private static MessageLog Instance;

	public int DrawOrder;
	public float Lifetime;
	public float FadeStart;
	public Vector2 Position;
	public float LineHeight;
	public float LineSpacing;

	private class Message
	{
		public float Time;
		public string Text;
		public Color Color;
	}
	
	private List<Message> m_messages = new List<Message>();
	private Message m_statusMessage;
	
	public static void AddMessage(string text)
	{
		AddMessage(text, Color.white);
	}

	/// <summary>
	/// Dropped silently when no instance exists. SetStatus and ClearStatus do not check for one.
	/// </summary>
	public static void AddMessage(string text, Color color)
	{
		if (Instance)
		{
			Instance.AddNewMessage(text, color);
		}
	}

	public static void SetStatus(string status)
	{
		Instance.SetStatusText(status, Color.white);
	}

	public static void SetStatus(string status, Color color)
	{
		Instance.SetStatusText(status, color);
	}

	public static void ClearStatus()
	{
		Instance.ClearStatusText();
	}

	public void AddNewMessage(string text, Color color)
	{
		Message msg = new Message {
			Time = Time.time,
			Text = text,
			Color = color			
		};
		m_messages.Add(msg);
	}

	public void SetStatusText(string text, Color color)
	{
		m_statusMessage = new Message {
			Time = Time.time,
			Text = text,
			Color = color
		};
	}

	public void ClearStatusText()
	{
		m_statusMessage = null;
	}

	void Awake()
	{
		// A second log destroys itself, so the first one stays the Instance.
		if (null != Instance)
		{
			Destroy(gameObject);
			return;
		}
		m_messages = new List<Message>();
		Instance = this;
	}
	
	void Update()
	{
		m_messages.RemoveAll(msg => Time.time - msg.Time >= Lifetime);
	}
	
	void OnGUI()
	{
		GameUI.Setup();
				
		GUI.depth = DrawOrder;

		Vector2 pos = Position;
		// Starting one spacing per message below Position and moving up puts the oldest message
		// lowest and the newest at Position.
		pos.y += LineSpacing * m_messages.Count;

		foreach (var msg in m_messages)
		{
			pos.y -= LineSpacing;
			// Example: with Lifetime 5 and FadeStart 3, a 4-second-old message has alpha 1 - (1/2)
			// = 0.5.
			float fade = 1 - Mathf.Clamp01((Time.time - msg.Time - FadeStart) / (Lifetime - FadeStart));
			GUI.color = new Color(msg.Color.r, msg.Color.g, msg.Color.b, fade);
			GameUI.Label(new Rect(pos.x, pos.y, GameUI.ScreenWidth, LineHeight), msg.Text);
		}

		GUI.color = Color.white;

		if (m_statusMessage != null)
		{
			GameUI.CenteredLabel(GameUI.ScreenWidth/2, GameUI.ScreenHeight/2, m_statusMessage.Text);
		}
	}
}
