/*
 * Dialog offering an artifact item: Yes reports the find to MissionManager, adds an item
 * instantiated from Artifact to the inventory and destroys the pillar, while No clears Active
 * until OnPlayerExited sets it again.
 */
using System.Xml;
using UnityEngine;

public class ArtifactPillar : AdventureDialog
{
	public Item Artifact;

	protected void Start()
	{
		base.Start();
		// Undoes the enabling done by the base dialog, so nothing draws until the component is
		// enabled again.
		enabled = false;

		Options = new string[]{"Yes","No"};
		Title = "Artifact";
		Text = "You have found an artifact.\n\nDo you wish to take it?";
	}

	protected override void Choice(string choice)
	{
		if(choice == "Yes")
		{
			MissionManager mm = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
			mm.FoundArtifact();
			Game.Inventory.Add(ItemGenerator.Instantiate<Item>(Artifact));
			MessageLog.AddMessage("Found an Artifact", Color.yellow);
			Object.DestroyObject (gameObject);
		}
		else
		{
			Active = false;
		}
	}

	public override void OnPlayerExited (UnityEngine.GameObject player)
	{
		Active = true;
	}

	public override void ReadXml(XmlReader reader)
    {
    	base.ReadXml(reader);
		// Reads in the same order WriteXml writes: base fields first, then the serialized artifact
		// string.
		string artifactStr = reader.Read<string>();
		Artifact = ItemGenerator.DeserializeItem(artifactStr);
    }
    public override void WriteXml(XmlWriter writer)
    {
    	base.WriteXml(writer);
    	writer.Write(ItemGenerator.SerializeItem(Artifact));
    }
}
