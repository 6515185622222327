/*
 * Kills every player unit, through the scene's unit controller, when an object on the "Enemy"
 * layer enters this trigger volume.
 */
using UnityEngine;

public class LoseArea : MonoBehaviour {

	private BattleController battleController;
	private UnitController unitController;
	private CharacterStatus player_status;

	// Use this for initialization
	void Start () {

		battleController = GameObject.FindWithTag ("MainCont").transform.GetComponent <BattleController> ();
		// The controller is looked up once, by object name "Unit".
		unitController = GameObject.Find ("Unit").transform.GetComponent <UnitController> ();

	}
	
	void OnTriggerEnter (Collider other) {

		// Compares the layer name, not the tag.
		string tagname = LayerMask.LayerToName(other.gameObject.layer);
		Debug.Log ("Lose_Area_Collision :" + tagname);

		if (tagname == "Enemy") {
			unitController.AllPlayerKill ();
		}


	}


}
