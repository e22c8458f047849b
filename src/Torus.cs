using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Torus : MonoBehaviour
{
	private Rigidbody _controller;
	private List<Collider> _colliders;
	private Vector3 _startPos;

	public void Awake() {
		// Needs an object tagged "Torus controller" that has a Rigidbody.
		_controller = GameObject.FindGameObjectWithTag("Torus controller").GetComponent<Rigidbody>();
		_colliders = GetComponentsInChildren<Collider>().ToList();
		_startPos = transform.position;
	}
	
	public void OnCollisionEnter(Collision collision) {
		GetComponent<AudioSource>().Play();
		// A floor hit sends the torus back to its start. Any other hit moves it to the other
		// collider's position.
		var collisionPos = collision.collider.tag == "Floor"? _startPos : collision.collider.transform.position;

		//Move to contacted position
		GetComponent<Rigidbody>().isKinematic = true;
		// The position jump happens while the body is kinematic and its colliders are triggers.
		_colliders.ForEach(c => c.isTrigger = true);
		transform.position = collisionPos;	

		//Snap back into physics simulation
		GetComponent<Rigidbody>().isKinematic = false;
		// The controller's displacement, not a velocity, is added to the main camera so the view
		// moves with the jump.
		_colliders.ForEach(c => c.isTrigger = false);

		//Carry Camera on this universe's collision physics

		//1. Grab pre-collision position
		var positionBeforeCollision = _controller.transform.position;

		//2. Set new position along on contact
		_controller.transform.position = collisionPos;

		//3. Find the controller's displacement
		var displacement = _controller.transform.position - positionBeforeCollision;

		//4. Carry onto primary camera
		Camera.main.transform.Translate(displacement, Space.World);
	}
}
