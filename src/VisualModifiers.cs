/*
 * VisualModifier is a timed effect on a creature whose Apply does nothing. The flash subclass sets
 * GUI.color, alternating between its color's alpha and fully transparent.
 */
using UnityEngine;


class VisualModifier
{
	public Creature Target;
	public float StartTime;
	public float Duration;

	public virtual void Apply()
	{
		return;
	}
}

class VisualModifierFlash : VisualModifier
{
	public bool Visible;
	public float NextFlash;
	public float FlashRate;
	public Color Color;

	public override void Apply()
	{
		if (NextFlash <= Time.time)
		{
			Visible = !Visible;
			// Advances by one step per call, so after a stall several frames may each toggle.
			NextFlash += FlashRate;
		}
		
		Color usedColor = Color;
		usedColor.a *= Visible ? 1 : 0;
		
		GUI.color = usedColor;
	}
}
