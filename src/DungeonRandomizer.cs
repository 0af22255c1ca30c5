/*
 * Shows a series of random dungeons. Each one gets a random style, seed and size, and the orbiting
 * camera is centred on it. The timer rolls over each period, and a numbered screenshot is saved
 * once per dungeon.
 */
using UnityEngine;

public class DungeonRandomizer : MonoBehaviour
{
	private float m_timer;
	public float Timer = 10;

    public DungeonStyle[] Styles;

    int m_screenShotCounter = 0;
    bool m_ssTaken = false;

	// Use this for initialization
	void Start ()
    {
        NewDungeon();
    }

	// Update is called once per frame
	void Update ()
    {
        // The timer grows by a fixed 1/30 per frame rather than by real elapsed time.
        m_timer += 1f / 30f;

        if (m_timer > Timer)
        {
            m_timer -= Timer;
            m_ssTaken = false;
            NewDungeon();
        }

        // The flag allows one screenshot per dungeon, taken once the timer passes 0.5.
        if ((m_timer > 0.5f) && !m_ssTaken)
        {
            m_ssTaken = true;
            Application.CaptureScreenshot("c:/temp/ss/dgn_" + m_screenShotCounter.ToString("D4") + ".png");
            m_screenShotCounter++;
        }
    }

    void NewDungeon()
    {
        Dungeon dgn = GameObject.Find("Dungeon").GetComponent<Dungeon>();
        Game.Party = new Party();
        dgn.Style = RandomEx.FromArray(Styles);
        dgn.Seed = Random.Range(int.MinValue, int.MaxValue);
        // The int form of Range excludes the upper bound, so sizes run from 12 to 31.
        dgn.Width = Random.Range(12, 32);
        dgn.Height = Random.Range(12, 32);
        dgn.BuildDungeon();

        CameraOrbiter orbiter = Camera.main.GetComponent<CameraOrbiter>();
        orbiter.Target = new Vector3(dgn.Width / 2, 0, dgn.Height / 2);

        RenderSettings.ambientLight = Color.black;
        RenderSettings.fog = false;
    }
}
