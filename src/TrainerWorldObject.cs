/*
 * Opens the trainer interface, a prefab taken from the trainer type, for a visiting party and
 * hides the world UI until that interface reports it is done. The interface's object is destroyed
 * on completion, and the trainer has no saved state beyond the base object's.
 */
using System;
using UnityEngine;

public class TrainerWorldObject : WorldObject {

    bool m_interacting;

    public TrainerWorldObject() {
    }

    public TrainerWorldObject( WorldObjectType type, Point pos )
        : base( type, pos ) {

    }

    WorldTrainerType TrainerType {
        get {
            return Type as WorldTrainerType;
        }
    }

    public override bool WantInteraction( WorldParty party ) {
        // Without a party there is nothing to train, so no dialog is opened.
        return null != party;
    }

    public override void BeginInteraction( WorldParty party ) {
        base.BeginInteraction( party );

        if (party != null) {
            WorldUI worldUI = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
            worldUI.enabled = false;

            Transform uiObj = UnityEngine.Object.Instantiate( TrainerType.TrainerUI ) as Transform;
            PlayerHud hud = uiObj.GetComponent<PlayerHud>();
            hud.Party = party.Party;
            // The HUD gets the visiting party and is put in its Disable mode while the trainer
            // screen is shown.
            hud.Mode = PlayerHudMode.Disable;
            hud.OnDone = () => {
                m_interacting = false;
                worldUI.enabled = true;
                // Destroying the instantiated prefab here is what closes the screen; interaction
                // is allowed again only after this callback clears m_interacting.
                UnityEngine.Object.Destroy( uiObj.gameObject );
            };

            TrainerUI town = uiObj.GetComponent<TrainerUI>();
            town.TrainerType = TrainerType;
            town.WorldObject = this;

            m_interacting = true;
        }
    }

    public override bool Interact() {
        WorldUI ui = GameObject.Find( "WorldUI" ).GetComponent<WorldUI>();
        ui.enabled = !m_interacting;

        return !m_interacting;
    }

    public override void ReadXml( System.Xml.XmlReader reader ) {
        base.ReadXml( reader );
    }

    public override void WriteXml( System.Xml.XmlWriter writer ) {
        base.WriteXml( writer );
    }
}
