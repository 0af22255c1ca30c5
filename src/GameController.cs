/*
 * On Awake, hands start-up to the FlowController singleton.
 */
using UnityEngine;

public class GameController : MonoBehaviour
{
	private void Awake()
	{
        FlowController.Instance.StartGame();
	}
}
