/*
 * A trap whose animator shows its state, copying each base state change into the Sprung and
 * Disarmed animator bools.
 */
using UnityEngine;

public class MovingTrap : Trap
{
	private Animator m_animator;
	private int m_keySprung;
	private int m_keyDisarmed;

	protected void Start()
	{
		m_keySprung = Animator.StringToHash("Sprung");
		m_keyDisarmed = Animator.StringToHash("Disarmed");
		m_animator = GetComponentInChildren<Animator>();
		// The hashes and the animator are set before base.Start because the base Start calls the
		// overridden SetState, which uses them.
		base.Start();
	}
	
	protected override void SetState(bool sprung, bool disarmed)
	{
		base.SetState(sprung, disarmed);
		
		m_animator.SetBool(m_keySprung, Sprung);
		m_animator.SetBool(m_keyDisarmed, Disarmed);
	}
}
