/*
 * Base for building dialogs: a done callback, a per-frame GUI hook and the building and town
 * context.
 */
using UnityEngine;
using System;

public class BuildingDialogUI : MonoBehaviour
{
	public Action OnDone;
	public Func<bool> OnGuiCallback;

	public Building Building;
	public TownUI TownUI;
}
