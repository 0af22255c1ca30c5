/*
 * Draw order and background texture; Unity attaches a TownUI alongside.
 */
using UnityEngine;

[RequireComponent(typeof(TownUI))]
public class TownRenderer : MonoBehaviour
{
	public int DrawOrder = 0;
	public Texture Background;
}
